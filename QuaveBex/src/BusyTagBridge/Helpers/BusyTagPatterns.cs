/*
 * Picks device light patterns and their repeat counts for a pattern type or color, and builds
 * simple generated patterns. Named patterns come from the library's PatternList table. Traffic
 * lights, rainbow, random and flash patterns are built here as lists of PatternLine whose second
 * argument is a hex RGB color.
 */
using System;
using System.Collections.Generic;
using BusyTag.Lib.Util;
using LuxaforSharp;
using static BusyTag.Lib.Util.PatternListCommands;

namespace QuaveBex.BusyTagBridge.Helpers;

public static class BusyTagPatterns
{
    public static PatternListItem PatternListByKey(PatternName name)
    {
        return PatternList[name];
    }

    /// <summary>
    /// Unhandled types give null, so callers must check the result before playing it.
    /// </summary>
    public static PatternListItem? GetPatternByPatternType(PatternType pattern)
    {
        return pattern switch
        {
            PatternType.Police => PatternListByKey(PatternName.PoliceLights),

            PatternType.TrafficLights => new PatternListItem("Luxafor",
            [
                new PatternLine(28, "FF0000", 25, 500),
                new PatternLine(34, "FFFF00", 25, 500),
                new PatternLine(127, "00FF00", 25, 500),
                new PatternLine(0, "000000", 25, 0)
            ]),

            PatternType.Rainbow => new PatternListItem("Rainbow",
            [
                new PatternLine(127, "FF0000", 15, 15),
                new PatternLine(127, "FFFF00", 15, 15),
                new PatternLine(127, "00FF00", 15, 15),
                new PatternLine(127, "00FFFF", 15, 15),
                new PatternLine(127, "0000FF", 15, 15),
                new PatternLine(127, "FF00FF", 15, 15),
            ]),

            _ => null
        };
    }

    /// <summary>
    /// Matches the types of GetPatternByPatternType: Police repeats 9 times, Rainbow 3 times, and
    /// every other type once.
    /// </summary>
    public static int GetRepeatCountByPatternType(PatternType pattern)
    {
        return pattern switch
        {
            PatternType.Police => 9,
            PatternType.Rainbow => 3,
            _ => 1
        };
    }

    /// <summary>
    /// Only RGB is compared, so alpha is ignored, and colors missing from the table, such as
    /// orange, give null.
    /// </summary>
    public static PatternListItem? GetFlashPatternByColor(System.Windows.Media.Color color)
    {
        return (color.R, color.G, color.B) switch
        {
            (0xff, 0xff, 0x0) => PatternListByKey(PatternName.YellowFlash),
            (0xff, 0x0, 0x0) => PatternListByKey(PatternName.RedFlash),
            (0x0, 0x0, 0xff) => PatternListByKey(PatternName.BlueFlash),
            (0xff, 0x0, 0xff) => PatternListByKey(PatternName.MagentaFlash),
            (0x0, 0xff, 0xff) => PatternListByKey(PatternName.CyanFlash),
            (0x0, 0xff, 0x0) => PatternListByKey(PatternName.GreenFlash),
            (0xff, 0xff, 0xff) => PatternListByKey(PatternName.WhiteFlash),
            _ => null
        };
    }

    /// <summary>
    /// Only the four listed colors have a single-wave pattern; yellow, cyan and magenta give null.
    /// </summary>
    public static PatternListItem? GetWavePatternByColor(System.Windows.Media.Color color)
    {
        return (color.R, color.G, color.B) switch
        {
            (0xff, 0x0, 0x0) => PatternListByKey(PatternName.RedSingleWave),
            (0x0, 0xff, 0x0) => PatternListByKey(PatternName.GreenSingleWave),
            (0x0, 0x0, 0xff) => PatternListByKey(PatternName.BlueSingleWave),
            (0xff, 0xff, 0xff) => PatternListByKey(PatternName.WhiteSingleWave),
            _ => null
        };
    }

    public static List<PatternLine> GetRandomPattern(string color)
    {
        List<PatternLine> patternLines = [];
        Random random = new();
        for (var i = 0; i < 8; i++)
        {
            // Even steps are black at 127. Odd steps use the given color with a first value drawn
            // from 1 to 126, since Random.Next excludes its upper bound.
            patternLines.Add(new PatternLine(i % 2 == 1 ? random.Next(1, 127) : 127,
                i % 2 == 1 ? color : "000000", 10, 10));
        }

        // A final black line follows the eight alternating steps, making nine lines in all.
        patternLines.Add(new PatternLine(0, "000000", 25, 0));

        return patternLines;
    }

    public static List<PatternLine> GenerateFlashPattern(string color, byte speed)
    {
        // Doubling happens in int before the cast, and the clamp stops wrap-around: 100 becomes
        // 200, while 200 gives 400 and is held at 255 instead of wrapping to 144.
        speed = (byte)Math.Min(255, speed * 2);
        return
        [
            new PatternLine(127, "000000", speed, 0),
            new PatternLine(127, color, speed, 10)
        ];
    }
}

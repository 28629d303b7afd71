// Stand-in for BusyTag.Lib's PatternListCommands, the library's named LED patterns (not served by
// any registry here). Only the names the host looks up, each built here from its name: a flash
// blinks the colour on all LEDs, a single wave fades it in and out once, police lights alternate
// red and blue.
namespace BusyTag.Lib.Util
{
    public static class PatternListCommands
    {
        public enum PatternName
        {
            PoliceLights,
            RedFlash,
            GreenFlash,
            BlueFlash,
            YellowFlash,
            CyanFlash,
            MagentaFlash,
            WhiteFlash,
            RedSingleWave,
            GreenSingleWave,
            BlueSingleWave,
            WhiteSingleWave,
        }

        private const int AllLeds = 127;

        private static PatternListItem Flash(string name, string color) => new(name,
        [
            new PatternLine(AllLeds, color, 5, 10),
            new PatternLine(AllLeds, "000000", 5, 10),
        ]);

        private static PatternListItem SingleWave(string name, string color) => new(name,
        [
            new PatternLine(AllLeds, color, 50, 0),
            new PatternLine(AllLeds, "000000", 50, 0),
        ]);

        public static readonly Dictionary<PatternName, PatternListItem> PatternList = new()
        {
            [PatternName.PoliceLights] = new PatternListItem("Police lights",
            [
                new PatternLine(AllLeds, "FF0000", 5, 5),
                new PatternLine(AllLeds, "0000FF", 5, 5),
            ]),
            [PatternName.RedFlash] = Flash("Red flash", "FF0000"),
            [PatternName.GreenFlash] = Flash("Green flash", "00FF00"),
            [PatternName.BlueFlash] = Flash("Blue flash", "0000FF"),
            [PatternName.YellowFlash] = Flash("Yellow flash", "FFFF00"),
            [PatternName.CyanFlash] = Flash("Cyan flash", "00FFFF"),
            [PatternName.MagentaFlash] = Flash("Magenta flash", "FF00FF"),
            [PatternName.WhiteFlash] = Flash("White flash", "FFFFFF"),
            [PatternName.RedSingleWave] = SingleWave("Red single wave", "FF0000"),
            [PatternName.GreenSingleWave] = SingleWave("Green single wave", "00FF00"),
            [PatternName.BlueSingleWave] = SingleWave("Blue single wave", "0000FF"),
            [PatternName.WhiteSingleWave] = SingleWave("White single wave", "FFFFFF"),
        };
    }
}

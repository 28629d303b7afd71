/*
 * Defines the fixed set of image choices as a SmartEnum, where each static instance pairs a
 * PascalCase name with a lowercase string value, and SmartEnum lets callers look up an instance by
 * either one.
 */
using Ardalis.SmartEnum;
using BusyTag.Lib.Util;

namespace QuaveBex.busytag;

public class BusyTagImageName : SmartEnum<BusyTagImageName, string> {
    public static BusyTagImageName Off = new BusyTagImageName("Off", "off");
    public static BusyTagImageName Red = new BusyTagImageName("Red", "red");
    public static BusyTagImageName Green = new BusyTagImageName("Green", "green");
    public static BusyTagImageName Blue = new BusyTagImageName("Blue", "blue");
    public static BusyTagImageName Yellow = new BusyTagImageName("Yellow", "yellow");
    public static BusyTagImageName Cyan = new BusyTagImageName("Cyan", "cyan");
    public static BusyTagImageName Magenta = new BusyTagImageName("Magenta", "magenta");
    public static BusyTagImageName White = new BusyTagImageName("White", "white");
    /// <summary>
    /// The three tomato entries use snake_case values such as "tomato_focused", unlike the
    /// single-word colour values above.
    /// </summary>
    public static BusyTagImageName TomatoFocused = new BusyTagImageName("TomatoFocused", "tomato_focused");
    public static BusyTagImageName TomatoShortBreak = new BusyTagImageName("TomatoShortBreak", "tomato_short_break");
    public static BusyTagImageName TomatoLongBreak = new BusyTagImageName("TomatoLongBreak", "tomato_long_break");
    public static BusyTagImageName Custom = new BusyTagImageName("Custom", "custom");
    public static BusyTagImageName Update = new BusyTagImageName("Update", "update");

    /// <summary>
    /// Passes the name and value to the SmartEnum base, which stores them as the Name and Value
    /// used when looking up instances.
    /// </summary>
    public BusyTagImageName(string name, string value) : base(name, value) {
    }
}

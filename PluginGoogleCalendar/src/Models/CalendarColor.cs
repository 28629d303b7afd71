/*
 * Defines a fixed set of named calendar colors, each keyed by a hex string that is parsed once
 * into a MAUI Color when the instance is built. The static instances register with SmartEnum, so
 * lookup by name or by hex value goes through the base class. FromColorId maps a numeric color id
 * onto one instance, and Calendar.GetCalendarColor relies on it to turn its stored id into a
 * color.
 */
using Ardalis.SmartEnum;

namespace PluginGoogleCalendar.Models;

public class CalendarColor : SmartEnum<CalendarColor, string>
{
    public static CalendarColor Cocoa = new("Cocoa", "#795548");
    public static CalendarColor Flamingo = new("Flamingo", "#E67C73");
    public static CalendarColor Tomato = new("Tomato", "#D50000");
    public static CalendarColor Tangerine = new("Tangerine", "#F4511E");
    public static CalendarColor Pumpkin = new("Pumpkin", "#EF6C00");
    public static CalendarColor Mango = new("Mango", "#F09300");
    public static CalendarColor Eucalyptus = new("Eucalyptus", "#009688");
    public static CalendarColor Basil = new("Basil", "#0B8043");
    public static CalendarColor Pistachio = new("Pistachio", "#7CB342");
    public static CalendarColor Avocado = new("Avocado", "#C0CA33");
    public static CalendarColor Citron = new("Citron", "#E4C441");
    public static CalendarColor Banana = new("Banana", "#F6BF26");
    public static CalendarColor Sage = new("Sage", "#33B679");
    public static CalendarColor Peacock = new("Peacock", "#039BE5");
    public static CalendarColor Cobalt = new("Cobalt", "#4285F4");
    public static CalendarColor Blueberry = new("Blueberry", "#3F51B5");
    public static CalendarColor Lavender = new("Lavender", "#7986CB");
    public static CalendarColor Wisteria = new("Wisteria", "#B39DDB");
    public static CalendarColor Graphite = new("Graphite", "#616161");
    public static CalendarColor Birch = new("Birch", "#A79B8E");
    public static CalendarColor Radicchio = new("Radicchio", "#AD1457");
    public static CalendarColor CherryBlossom = new("CherryBlossom", "#D81B60");
    public static CalendarColor Grape = new("Grape", "#8E24AA");
    public static CalendarColor Amethyst = new("Amethyst", "#9E69AF");

    /// <summary>
    /// The hex value is parsed here, so Color stays fixed for the life of the instance and reads
    /// never parse again.
    /// </summary>
    public CalendarColor(string name, string value) : base(name, value)
    {
        Color = Microsoft.Maui.Graphics.Color.FromArgb(value);
    }

    public Microsoft.Maui.Graphics.Color Color { get; }
    

    /// <summary>
    /// Ids 1 to 24 follow the declaration order of the fields above, and zero, negative or larger
    /// ids all fall back to Blueberry, so no id is left unmapped. For example, 16 returns
    /// Blueberry, 1 returns Cocoa and 0 also returns Blueberry.
    /// </summary>
    public static CalendarColor FromColorId(int colorId) => colorId switch
    {
        1 => Cocoa,
        2 => Flamingo,
        3 => Tomato,
        4 => Tangerine,
        5 => Pumpkin,
        6 => Mango,
        7 => Eucalyptus,
        8 => Basil,
        9 => Pistachio,
        10 => Avocado,
        11 => Citron,
        12 => Banana,
        13 => Sage,
        14 => Peacock,
        15 => Cobalt,
        16 => Blueberry,
        17 => Lavender,
        18 => Wisteria,
        19 => Graphite,
        20 => Birch,
        21 => Radicchio,
        22 => CherryBlossom,
        23 => Grape,
        24 => Amethyst,
        _ => Blueberry
    };
}

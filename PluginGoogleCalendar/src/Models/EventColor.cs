/*
 * Event color palette of eleven named CalendarColor instances with their hex values, plus
 * FromColorId to map an event color id onto one of them.
 */
using Ardalis.SmartEnum;

namespace PluginGoogleCalendar.Models;

public class EventColor : SmartEnum<CalendarColor, string>
{
    public static CalendarColor Lavender = new("Lavender", "#7986CB");
    public static CalendarColor Sage = new("Sage", "#33B679");
    public static CalendarColor Grape = new("Grape", "#8E24AA");
    public static CalendarColor Flamingo = new("Flamingo", "#E67C73");
    public static CalendarColor Banana = new("Banana", "#F6BF26");
    public static CalendarColor Tangerine = new("Tangerine", "#F4511E");
    public static CalendarColor Peacock = new("Peacock", "#039BE5");
    public static CalendarColor Graphite = new("Graphite", "#616161");
    public static CalendarColor Blueberry = new("Blueberry", "#3F51B5");
    public static CalendarColor Basil = new("Basil", "#0B8043");
    public static CalendarColor Tomato = new("Tomato", "#D50000");

    public EventColor(string name, string value) : base(name, value)
    {
        Color = Microsoft.Maui.Graphics.Color.FromArgb(value);
    }

    public Microsoft.Maui.Graphics.Color Color { get; }
    

    /// <summary>
    /// Ids 1 to 11 follow the declaration order, and any other id, including zero, returns
    /// Blueberry. For example, 7 gives Peacock and 12 gives Blueberry. The same id means a
    /// different color than in CalendarColor.FromColorId, where 1 is Cocoa rather than Lavender.
    /// </summary>
    public static CalendarColor FromColorId(int colorId) => colorId switch
    {
        1 => Lavender,
        2 => Sage,
        3 => Grape,
        4 => Flamingo,
        5 => Banana,
        6 => Tangerine,
        7 => Peacock,
        8 => Graphite,
        9 => Blueberry,
        10 => Basil,
        11 => Tomato,
        _ => Blueberry
    };
}

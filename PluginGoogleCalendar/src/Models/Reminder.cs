/*
 * Reminder settings kept in TOML, combining an amount with a unit string that GetTimeSpan checks
 * against ReminderUnit to build a duration. Each new reminder receives a fresh Cuid2 id.
 */
using System;
using Ardalis.SmartEnum;
using Tomlyn.Model;
using Visus.Cuid;

namespace PluginGoogleCalendar.Models;

public class ReminderUnit : SmartEnum<ReminderUnit, string>
{
    public static ReminderUnit Seconds = new("Seconds", "seconds");
    public static ReminderUnit Minutes = new("Minutes", "minutes");
    public static ReminderUnit Hours = new("Hours", "hours");
    
    public ReminderUnit(string name, string value) : base(name, value) { }
}

public class Reminder : ITomlMetadataProvider
{
    public string Id { get; init; } = new Cuid2().ToString();
    public int Value { get; set; } = 15;
    /// <summary>
    /// Stored as the plain value string, with the SmartEnum converting implicitly to it, so any
    /// text can be loaded here and is checked later.
    /// </summary>
    public string Unit { get; set; } = ReminderUnit.Minutes;
    public int PatternId { get; set; } = 104;

    TomlPropertiesMetadata? ITomlMetadataProvider.PropertiesMetadata { get; set; }

    public TimeSpan GetTimeSpan()
    {
        ReminderUnit unit;
        // An unknown unit string makes FromValue throw, and the catch turns that into a zero span
        // instead of an exception.
        try
        {
            unit = ReminderUnit.FromValue(Unit);
        }
        catch
        {
            return TimeSpan.Zero;
        }

        // For example, a Value of 15 with the Unit "minutes" gives 15 minutes, and 2 with "hours"
        // gives 2 hours.
        return unit.Name switch
        {
            "Seconds" => TimeSpan.FromSeconds(Value),
            "Minutes" => TimeSpan.FromMinutes(Value),
            "Hours" => TimeSpan.FromHours(Value),
            _ => TimeSpan.Zero
        };
    }
}

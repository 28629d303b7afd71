/*
 * Holds the calendars and reminders, keyed by string, that are read from and written to the TOML
 * cache file.
 */
using PluginGoogleCalendar.Models;
using Tomlyn.Model;

namespace PluginGoogleCalendar.Utils;

public class CacheModel :
    ITomlMetadataProvider
{
    /// <summary>
    /// Gives Tomlyn a place to keep TOML metadata for the properties when it reads and writes this
    /// model.
    /// </summary>
    TomlPropertiesMetadata? ITomlMetadataProvider.PropertiesMetadata { get; set; }
    
    public Dictionary<string, Calendar> Calendars { get; set; } = new();
    
    public Dictionary<string, Reminder> Reminders { get; set; } = new();
}

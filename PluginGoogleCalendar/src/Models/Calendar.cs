/*
 * Calendar model kept as TOML, holding an id, display text, an enable flag that defaults to true,
 * a numeric color id and its events keyed by string.
 */
using System.Collections.Generic;
using Tomlyn.Model;

namespace PluginGoogleCalendar.Models;

public class Calendar : ITomlMetadataProvider
{
    public bool Enabled { get; set; } = true;
    public string Id { get; init; } = "";
    public string Summary { get; set; } = "";
    public string? Description { get; set; }
    public int ColorId { get; set; }

    /// <summary>
    /// Ids outside 1 to 24, including the default 0, resolve to Blueberry.
    /// </summary>
    public CalendarColor GetCalendarColor() => CalendarColor.FromColorId(ColorId);

    public Dictionary<string, CalendarEvent> Events { get; set; } = new();

    TomlPropertiesMetadata? ITomlMetadataProvider.PropertiesMetadata { get; set; }
}

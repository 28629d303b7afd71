/*
 * Plain event model with an id, optional text, color data, all-day and busy flags, and start and
 * end times that both default to midnight today when the object is created.
 */
using System;
using Ardalis.SmartEnum;
using Google.Apis.Calendar.v3.Data;

namespace PluginGoogleCalendar.Models;

public class CalendarEvent
{
    public string Id { get; init; } = "";
    public string? Summary { get; set; }
    public string? Description { get; set; }
    public DateTime Start { get; set; } = DateTime.Today;
    public DateTime End { get; set; } = DateTime.Today;
    public ColorType ColorType { get; set; }
    public int ColorId { get; set; }
    public bool IsFullDays { get; set; }
    public bool Busy { get; set; }
}

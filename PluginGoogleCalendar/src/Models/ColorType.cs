namespace PluginGoogleCalendar.Models;

/// <summary>
/// Controls what colour can be used for an event
/// </summary>
public enum ColorType
{
    /// <summary>
    /// Get the colour of the User's calendar
    /// </summary>
    Calendar = 0,
    
    /// <summary>
    /// Get the colour the event
    /// </summary>
    Event = 1,
}

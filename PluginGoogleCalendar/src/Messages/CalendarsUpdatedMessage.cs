/*
 * Reports calendar changes as two string lists, one for added and one for removed.
 */
using System.Collections.Generic;

namespace PluginGoogleCalendar.Messages;

public class CalendarsUpdatedMessage(List<string> added, List<string> removed)
{
    public List<string> Added { get; } = added;
    public List<string> Removed { get; } = removed;
}

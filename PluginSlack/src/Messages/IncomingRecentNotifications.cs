/*
 * Holds the given StatusMessage list itself, so later changes to it show through.
 */
using System.Collections.Generic;
using PluginSlack.Generated;

namespace PluginSlack.Messages;

public class IncomingRecentNotifications(List<StatusMessage> notifications)
{
    public List<StatusMessage> Notifications { get; } = notifications;
}

/*
 * Outgoing command kinds as a SmartEnum, where each instance pairs a PascalCase name with the
 * lowercase hyphenated string that the command DTOs' value converters write to JSON.
 */
using Ardalis.SmartEnum;

namespace PluginGoogleCalendar.Models;

public class CommandType : SmartEnum<CommandType, string>
{
    public static CommandType Ping = new("Ping", "ping");
    public static CommandType UpdateAuth = new("UpdateAuth", "update-auth");
    public static CommandType Subscribe = new("Subscribe", "subscribe");
    public static CommandType Unsubscribe = new("Unsubscribe", "unsubscribe");

    public CommandType(string name, string value) : base(name, value) { }
}

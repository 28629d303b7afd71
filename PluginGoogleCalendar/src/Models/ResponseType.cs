/*
 * Response kinds the server can send, each paired with its wire string, and ResponseMessageDto
 * reads its type field into one of these five.
 */
using Ardalis.SmartEnum;

namespace PluginGoogleCalendar.Models;

public class ResponseType : SmartEnum<ResponseType, string>
{
    public static ResponseType Ok = new("Ok", "ok");
    public static ResponseType Pong = new("Pong", "pong");
    public static ResponseType Error = new("Error", "error");
    public static ResponseType AuthExpiring = new("AuthExpiring", "auth-expiring");
    public static ResponseType Event = new("Event", "event");

    public ResponseType(string name, string value) : base(name, value) { }
}

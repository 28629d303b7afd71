/*
 * Carries the new logged-in state as a single read-only flag.
 */
namespace PluginGoogleCalendar.Messages;

public class AuthorizationStateChangedMessage(bool loggedIn)
{
    public bool LoggedIn { get; } = loggedIn;
}

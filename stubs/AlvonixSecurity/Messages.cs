// Stand-in for Alvonix.Security's messages (the Alvonix.Security library is served by no registry).
// Plain messenger messages with the constructor arguments and properties the Slack plug-in uses.
namespace Alvonix.Security.Messages;

public class AuthStateChangedMessage(bool signedIn)
{
    public bool SignedIn { get; } = signedIn;
}

public class LoginErrorMessage(string message)
{
    public string Message { get; } = message;
}

public class RequestSignIn();

public class RequestSignOut();

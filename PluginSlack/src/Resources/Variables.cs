namespace PluginSlack.Resources;

public static class Variables
{
    /// <summary>
    /// The Slack gateway's host[:port]; set through QUAVEBEX_SLACK_GATEWAY.
    /// </summary>
    public static readonly string ServerHost =
        Environment.GetEnvironmentVariable("QUAVEBEX_SLACK_GATEWAY") ?? "slack-gateway.example";
}

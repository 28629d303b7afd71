/*
 * Empty message whose type alone carries its meaning to a receiver.
 */
namespace PluginSlack.Messages;

public class RequestReauthentication();

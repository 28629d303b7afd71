using CommunityToolkit.Mvvm.Messaging.Messages;

namespace QuaveBex.BusyTagBridge.Messages;

/// <summary>
/// True while the BusyTag firmware is being updated.
/// </summary>
public class UpdateStateMessage(bool updating) : ValueChangedMessage<bool>(updating);

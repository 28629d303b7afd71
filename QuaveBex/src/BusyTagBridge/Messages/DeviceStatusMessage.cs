namespace QuaveBex.BusyTagBridge.Messages;

/// <summary>
/// What the BusyTag preparation is doing now; empty when it has nothing to report.
/// </summary>
public record DeviceStatusMessage(string Message);

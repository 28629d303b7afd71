namespace QuaveBex.Devices.SignalBridge.Models;

/// <summary>
/// A Signal device linked to this program, and whether it is online.
/// </summary>
public record SignalDevice(string Id, bool Connected);

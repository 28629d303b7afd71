namespace QuaveBex.BusyTagBridge.Models;

/// <summary>
/// The firmware server's answer to a latest-version request.
/// </summary>
public class VersionResponseDto
{
    public string Message { get; set; } = "";
    public string Version { get; set; } = "";
}

using QuaveBex.trace;

namespace QuaveBex;

/// <summary>
/// One queued notification: the pattern plus how many times to play it, zero meaning the pattern's
/// default.
/// </summary>
public class LuxNotificationQueueItem
{
    /// <summary>
    /// Pattern to play
    /// </summary>
    public LuxPattern Pattern { get; set; } = null!;

    /// <summary>
    /// Number of repetitions
    /// </summary>
    public byte Times { get; set; }
}

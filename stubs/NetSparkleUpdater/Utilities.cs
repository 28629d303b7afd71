// Stand-in for NetSparkleUpdater's Utilities (the NetSparkleUpdater library is served by no
// registry).
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater;

public static class Utilities
{
    /// <summary>Strict always needs a signature, UseIfPossible only when a key is known.</summary>
    public static bool IsSignatureNeeded(SecurityMode securityMode, bool hasValidKeyInformation) =>
        securityMode == SecurityMode.Strict || (securityMode == SecurityMode.UseIfPossible && hasValidKeyInformation);
}

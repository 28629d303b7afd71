// Stand-in for NetSparkleUpdater's enums (the NetSparkleUpdater library is served by no registry).
namespace NetSparkleUpdater.Enums;

/// <summary>How strictly signatures are required.</summary>
public enum SecurityMode
{
    Strict,
    UseIfPossible,
}

/// <summary>The outcome of checking a signature.</summary>
public enum ValidationResult
{
    Invalid,
}

/// <summary>The outcome of an update check.</summary>
public enum UpdateStatus
{
    UpdateAvailable,
    UpdateNotAvailable,
    CouldNotDetermine,
}

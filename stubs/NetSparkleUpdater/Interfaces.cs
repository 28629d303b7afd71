// Stand-in for NetSparkleUpdater's interfaces (the NetSparkleUpdater library is served by no
// registry).
namespace NetSparkleUpdater.Interfaces;

/// <summary>Checks signatures of downloaded content.</summary>
public interface ISignatureVerifier
{
    NetSparkleUpdater.Enums.SecurityMode SecurityMode { get; }
    bool HasValidKeyInformation();
    NetSparkleUpdater.Enums.ValidationResult VerifySignatureOfString(string signature, string dataToVerify);
}

/// <summary>Tells the version of the running program.</summary>
public interface IAssemblyAccessor
{
    string AssemblyVersion { get; }
}

/// <summary>Receives the updater's log messages.</summary>
public interface ILogger
{
    void PrintMessage(string message, params object[] arguments);
}

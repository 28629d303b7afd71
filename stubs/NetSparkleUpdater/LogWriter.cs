// Stand-in for NetSparkleUpdater's LogWriter (the NetSparkleUpdater library is served by no
// registry): writes the updater's messages to the debug output.
using System.Diagnostics;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater;

public class LogWriter : ILogger
{
    public void PrintMessage(string message, params object[] arguments) =>
        Debug.WriteLine("netsparkle: " + string.Format(message, arguments));
}

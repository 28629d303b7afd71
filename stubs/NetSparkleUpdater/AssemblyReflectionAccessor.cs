// Stand-in for NetSparkleUpdater's AssemblyReflectionAccessor (the NetSparkleUpdater library is
// served by no registry): the version of the entry assembly (the program passes no assembly path).
using System.Reflection;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.AssemblyAccessors;

public class AssemblyReflectionAccessor(string? assemblyPath) : IAssemblyAccessor
{
    public string AssemblyVersion => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0.0";
}

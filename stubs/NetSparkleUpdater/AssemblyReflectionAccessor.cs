// Stand-in for NetSparkleUpdater's AssemblyReflectionAccessor (the NetSparkleUpdater library is
// served by no registry): the version of the given assembly file, or of the entry assembly.
using System.Reflection;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.AssemblyAccessors;

public class AssemblyReflectionAccessor(string? assemblyPath) : IAssemblyAccessor
{
    public string AssemblyVersion =>
        (assemblyPath == null ? Assembly.GetEntryAssembly()?.GetName() : AssemblyName.GetAssemblyName(assemblyPath))
        ?.Version?.ToString() ?? "0.0.0.0";
}

/*
 * Points the update library's JSON configuration store at a fixed netsparkle.json file under the
 * user's local application data folder, so update state is kept per user.
 */
using NetSparkleUpdater.Configurations;
using NetSparkleUpdater.Interfaces;
using System;
using System.IO;

namespace QuaveBex.Updates;

public class Configuration : JSONConfiguration
{
    private static readonly string ApplicationDataPath =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Ralvinix\Luxafor");

    private static readonly string ConfigPath = Path.Combine(ApplicationDataPath, "netsparkle.json");

    public Configuration(IAssemblyAccessor assemblyAccessor) : base(assemblyAccessor, ConfigPath)
    {
    }
}

using Xunit;

namespace QuaveBex.Tests;

public interface ISamplePlugin
{
}

public class SamplePlugin : ISamplePlugin
{
}

public abstract class AbstractSamplePlugin : ISamplePlugin
{
}

public interface IDerivedSamplePlugin : ISamplePlugin
{
}

/// <summary>
/// GenericPluginLoader through copies of this assembly (the built plug-ins derive from WPF types,
/// which do not load here): a copy is loaded once per matching file name.
/// </summary>
public class PluginLoaderTests
{
    [Fact]
    public void LoadPlugins_LoadsOnlyPluginFiles_AndOnlyConcreteImplementers()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var self = typeof(PluginLoaderTests).Assembly.Location;
            foreach (var name in new[] { "PluginSample.dll", "NotificationPluginSample.dll", "PluginContractsSample.dll", "Sample.dll", "MyPluginSample.dll" })
            {
                File.Copy(self, Path.Combine(dir, name));
            }

            var plugins = GenericPluginLoader<ISamplePlugin>.LoadPlugins(dir);

            Assert.Equal(2, plugins.Count);
            Assert.All(plugins, p => Assert.IsType<SamplePlugin>(p));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void LoadPlugins_MissingFolder_GivesNone()
    {
        var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        Assert.Empty(GenericPluginLoader<ISamplePlugin>.LoadPlugins(missing));
    }
}

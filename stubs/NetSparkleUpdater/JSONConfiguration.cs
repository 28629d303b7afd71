// Stand-in for NetSparkleUpdater's JSONConfiguration (the NetSparkleUpdater library is served by no
// registry): the installed version, and the version the user chose to skip, kept in a JSON file.
using System.IO;
using System.Text.Json;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.Configurations;

public class JSONConfiguration
{
    private readonly string _savePath;

    public JSONConfiguration(IAssemblyAccessor assemblyAccessor, string savePath)
    {
        _savePath = savePath;
        InstalledVersion = assemblyAccessor.AssemblyVersion;
        try
        {
            var saved = JsonSerializer.Deserialize<SavedState>(File.ReadAllText(savePath));
            LastVersionSkipped = saved?.LastVersionSkipped ?? "";
        }
        catch (Exception)
        {
            // No file, or an unreadable one: nothing is skipped.
        }
    }

    public string InstalledVersion { get; }
    public string LastVersionSkipped { get; private set; } = "";

    public void SetVersionToSkip(string version)
    {
        LastVersionSkipped = version;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_savePath))!);
        File.WriteAllText(_savePath, JsonSerializer.Serialize(new SavedState { LastVersionSkipped = version }));
    }

    private class SavedState
    {
        public string LastVersionSkipped { get; set; } = "";
    }
}

using System.Collections.Generic;
using Tomlyn.Model;

namespace QuaveBex.utils
{
    /// <summary>
    /// The whole config.toml: one table per section and the last session lengths in seconds.
    /// </summary>
    public class ConfigModel : ITomlMetadataProvider
    {
        public AppSettingsTable AppSettings { get; set; } = new AppSettingsTable();
        public CustomColorTable CustomColor { get; set; } = new CustomColorTable();
        public BluetoothTable Bluetooth { get; set; } = new BluetoothTable();
        public SignalTable Signal { get; set; } = new SignalTable();
        public List<int> SessionLengths { get; set; } = new List<int>();
        TomlPropertiesMetadata ITomlMetadataProvider.PropertiesMetadata { get; set; }
    }
}

/*
 * Defines the TOML tables of the config file, with property defaults used for any key the file
 * lacks. Each class implements ITomlMetadataProvider so Tomlyn can keep per-property metadata,
 * such as comments, through a read and rewrite.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Tomlyn.Model;
using Tomlyn;

namespace QuaveBex.utils
{
    public class AppSettingsTable : ITomlMetadataProvider
    {
        /// <summary>
        /// Brightness starts at 0.5 when the file has no value.
        /// </summary>
        public double Brightness { get; set; } = 0.5;
        public int SolidColor { get; set; }
        TomlPropertiesMetadata ITomlMetadataProvider.PropertiesMetadata { get; set; }
    }

    public class CustomColorTable : ITomlMetadataProvider
    {
        /// <summary>
        /// An empty Hex or Status counts as unset, and CustomColorSettings then uses its fallbacks.
        /// </summary>
        public string Hex { get; set; } = "";
        public string Status { get; set; } = "";
        TomlPropertiesMetadata ITomlMetadataProvider.PropertiesMetadata { get; set; }
    }

    public class BluetoothTable : ITomlMetadataProvider
    {
        public bool Enabled { get; set; } = false;
        /// <summary>
        /// The list starts empty, so a file with no known devices still reads as an empty list.
        /// </summary>
        public List<KnownDevicePair> KnownDevices { get; set; } = new List<KnownDevicePair>();
        TomlPropertiesMetadata ITomlMetadataProvider.PropertiesMetadata { get; set; }
    }

    public class SignalTable : ITomlMetadataProvider
    {
        /// <summary>
        /// Signal control is on by default.
        /// </summary>
        public bool ControlEnabled { get; set; } = true;
        TomlPropertiesMetadata ITomlMetadataProvider.PropertiesMetadata { get; set; }
    }

    public class KnownDevicePair : ITomlMetadataProvider
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        TomlPropertiesMetadata ITomlMetadataProvider.PropertiesMetadata { get; set; }
    }
}

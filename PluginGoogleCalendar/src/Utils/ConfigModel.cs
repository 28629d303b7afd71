/*
 * Settings object that Tomlyn maps to and from the TOML config file. The property initializers are
 * the defaults used when a key is absent or no file exists.
 */
using Tomlyn.Model;

namespace PluginGoogleCalendar.Utils
{
    public class ConfigModel : ITomlMetadataProvider
    {
        TomlPropertiesMetadata? ITomlMetadataProvider.PropertiesMetadata { get; set; }

        public bool UseEventColors { get; set; } = true;

        public bool UseColorOnlyInEvent { get; set; } = true;

        public string BusyEventColor { get; set; } = "#FF0000";

        public string FreeEventColor { get; set; } = "#00FF00";

        public string OutsideOfEventColor { get; set; } = "#000000";
    }
}

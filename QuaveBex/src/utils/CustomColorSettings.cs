/*
 * Stores the user's custom colour and status in the config's CustomColor table. Reads fall back to
 * LuxSettings for the colour and to Available for the status. Alpha is always forced to 255. The
 * Color and Status properties re-read the config on every access, and saving writes the file and
 * mirrors the colour into LuxSettings.CustomColor.
 */
using System;
using System.Windows.Media;
using Ardalis.SmartEnum;
using QuaveBex.insights;
using QuaveBex.utils;
using MauiColor = Microsoft.Maui.Graphics.Color;

namespace QuaveBex.utils
{
    public static class CustomColorSettings
    {
        private static readonly InsightsStatus DefaultStatus = InsightsStatus.Available;

        public static Color Color => ReadColor();

        public static InsightsStatus Status => ReadStatus();

        public static void Save(Color color, InsightsStatus status)
        {
            // For example, ARGB (128,255,0,16) is stored as "#FF0010" with full alpha.
            var normalized = Normalize(color);
            var customColor = ConfigManager.Instance.ConfigModel.CustomColor;
            customColor.Hex = ToHex(normalized);
            customColor.Status = status.Value;
            ConfigManager.Instance.SaveConfig();
            LuxSettings.CustomColor = normalized;
        }

        public static void SaveColor(Color color)
        {
            // Only the colour changes; the status currently stored is kept.
            Save(color, ReadStatus());
        }

        public static void ApplyToMediator(bool isActive)
        {
            LuxCustomColorMediator.SetCustomColor(ReadColor(), isActive);
        }

        private static Color ReadColor()
        {
            if (!TryParseColor(ConfigManager.Instance.ConfigModel.CustomColor.Hex, out var color))
            {
                // A missing or unreadable hex falls back to the colour held in LuxSettings.
                return Normalize(LuxSettings.CustomColor);
            }

            return Normalize(color);
        }

        private static InsightsStatus ReadStatus()
        {
            if (!TryParseStatus(ConfigManager.Instance.ConfigModel.CustomColor.Status, out var status))
            {
                return DefaultStatus;
            }

            return status;
        }

        private static bool TryParseColor(string? value, out Color color)
        {
            color = LuxSettings.DefaultCustomColor;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            var trimmed = value.Trim();
            if (!trimmed.StartsWith("#"))
            {
                // Bare 6- or 8-digit values such as "ff0010" get a leading '#'. Other strings,
                // such as named colours like "Red", go to ColorConverter unchanged.
                if (trimmed.Length == 6 || trimmed.Length == 8)
                {
                    trimmed = "#" + trimmed;
                }
            }

            try
            {
                // ColorConverter throws on unparsable text, and the catch turns that into false.
                // The out value then stays at the default colour.
                var converted = ColorConverter.ConvertFromString(trimmed);
                if (converted is Color parsed)
                {
                    color = parsed;
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        private static bool TryParseStatus(string? value, out InsightsStatus status)
        {
            status = DefaultStatus;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            // A stored status is matched by its value first, then by its name, so either form is
            // read back.
            if (SmartEnum<InsightsStatus, string>.TryFromValue(value, out var parsedStatus))
            {
                status = parsedStatus;
                return true;
            }

            if (SmartEnum<InsightsStatus, string>.TryFromName(value, out parsedStatus))
            {
                status = parsedStatus;
                return true;
            }

            return false;
        }

        private static Color Normalize(Color color)
        {
            return Color.FromArgb(255, color.R, color.G, color.B);
        }

        private static string ToHex(Color color)
        {
            var normalized = Normalize(color);
            // Each channel is written as two uppercase hex digits, and alpha is dropped.
            return $"#{normalized.R:X2}{normalized.G:X2}{normalized.B:X2}";
        }
    }
}

/*
 * A fixed set of presence statuses as a string-valued smart enum, each name and stored value
 * paired with the colour used to show it.
 */
using Ardalis.SmartEnum;
using Microsoft.Maui.Graphics;

namespace QuaveBex.insights
{
    /// <summary>
    /// The user's presence. Names match the Slack gateway's presence names; the value is what the
    /// config file stores.
    /// </summary>
    public sealed class InsightsStatus : SmartEnum<InsightsStatus, string>
    {
        public static readonly InsightsStatus Offline = new(nameof(Offline), "offline", Color.FromRgb(0, 0, 0));
        public static readonly InsightsStatus Available = new(nameof(Available), "available", Color.FromRgb(0, 255, 0));
        /// <summary>
        /// Busy and DoNotDisturb share red, as Away and BeRightBack share yellow, so the colour
        /// alone does not identify a status.
        /// </summary>
        public static readonly InsightsStatus Busy = new(nameof(Busy), "busy", Color.FromRgb(255, 0, 0));
        public static readonly InsightsStatus DoNotDisturb = new(nameof(DoNotDisturb), "do-not-disturb", Color.FromRgb(255, 0, 0));
        public static readonly InsightsStatus Away = new(nameof(Away), "away", Color.FromRgb(255, 255, 0));
        public static readonly InsightsStatus BeRightBack = new(nameof(BeRightBack), "be-right-back", Color.FromRgb(255, 255, 0));

        public Color Color { get; }

        /// <summary>
        /// Private, so these six fields are the only instances.
        /// </summary>
        private InsightsStatus(string name, string value, Color color) : base(name, value)
        {
            Color = color;
        }
    }
}

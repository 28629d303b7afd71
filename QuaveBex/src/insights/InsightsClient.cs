/*
 * Holds one shared presence, activity and alert list, and raises PropertyChanged after each change
 * so bound views refresh. SetPresence and ChangeActivity overwrite their values without taking the
 * lock. CollectAlert builds a new list under the lock and swaps it in, so the code here never
 * changes a list once it has been handed out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;

namespace QuaveBex.insights
{
    public enum InsightsActivityType
    {
        Section,
        Integration
    }

    /// <summary>
    /// Keeps the current presence, the current activity (section or integration in view) and the
    /// alerts the notification plug-ins raised, for the Insights page.
    /// </summary>
    public class InsightsClient : INotifyPropertyChanged
    {
        private static readonly Lazy<InsightsClient> LazyInstance = new(() => new InsightsClient());

        public static InsightsClient Instance => LazyInstance.Value;

        private readonly object _lock = new();
        private List<string> _alerts = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        public InsightsStatus PresenceStatus { get; private set; } = InsightsStatus.Offline;

        /// <summary>The colour sent with the presence, or the presence's own colour, as hex.</summary>
        public string PresenceColor { get; private set; } = InsightsStatus.Offline.Color.ToHex();

        public string Activity { get; private set; } = "";

        public InsightsActivityType ActivityType { get; private set; }

        /// <summary>Newest first; a new list on each change, so bindings refresh.</summary>
        public IReadOnlyList<string> Alerts
        {
            // The lock makes a reader see the reference most recently swapped in by CollectAlert.
            get { lock (_lock) return _alerts; }
        }

        public void SetPresence(InsightsStatus status, Color? color = null)
        {
            PresenceStatus = status;
            // With no colour, the status's own colour is used, so SetPresence(s) stores s.Color as
            // hex.
            PresenceColor = (color ?? status.Color).ToHex();
            OnPropertyChanged(nameof(PresenceStatus));
            OnPropertyChanged(nameof(PresenceColor));
        }

        public void ChangeActivity(string activity, InsightsActivityType type)
        {
            Activity = activity;
            ActivityType = type;
            OnPropertyChanged(nameof(Activity));
            OnPropertyChanged(nameof(ActivityType));
        }

        public Task CollectAlert(string integration, string alert)
        {
            lock (_lock)
            {
                // The new entry goes first, so [A, B] becomes [new, A, B]; "T" is the culture's
                // long time format.
                var alerts = new List<string>(_alerts.Count + 1) { $"{DateTime.Now:T}  {integration}: {alert}" };
                alerts.AddRange(_alerts);
                _alerts = alerts;
            }
            // Raised after the lock is released, so handlers never run while holding it.
            OnPropertyChanged(nameof(Alerts));
            // The work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

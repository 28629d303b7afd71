/*
 * Holds one colored window of the day as start and end hour and minute, and keeps the end from
 * being earlier than the start. It reports activity and color changes to its owning TimersList,
 * which works out the active light from them. Times come in either as integers or as "HH:MM"
 * strings. Each setter adjusts the opposite end and then raises a change notification for all
 * properties. Analytics events are suppressed for the first half second after construction, so the
 * object-initializer assignments made while creating or loading a timer send none.
 */
using QuaveBex;
using QuaveBex.PluginContracts;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading.Tasks;

namespace PluginTimer
{
    public class LightTimer : INotifyPropertyChanged
    {
        /// <summary>
        /// The list this timer belongs to. The Light, LightBrush and IsActive setters use it
        /// without a null check, so they assume it was given.
        /// </summary>
        private TimersList _owner;
        private bool _isActive;
        private int _startH;
        private int _startM;
        private int _endH;
        private int _endM;
        private ICommand _deleteCommand;
        /// <summary>
        /// Analytics-Suppression.
        /// </summary>
        private bool _analyticsReady;

        public event PropertyChangedEventHandler PropertyChanged;

        public LightTimer(TimersList owner)
        {
            _owner = owner;
            // The flag flips on a continuation once the delay ends. Until then, every analytics
            // call in this class is skipped.
            Task.Delay(500).ContinueWith(t => { _analyticsReady = true; });
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Each timer starts with its own brush. Light changes this brush's color in place rather
        /// than replacing it.
        /// </summary>
        private SolidColorBrush _lightBrush = new SolidColorBrush(Colors.Black);

        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    // Created on first read and reused afterwards. The command parameter is
                    // ignored.
                    _deleteCommand = new RelayCommand(param => DeleteTimer());
                }
                return _deleteCommand;
            }
        }

        /// <summary>
        /// A timer with no owner cannot be removed, so deleting it does nothing.
        /// </summary>
        private void DeleteTimer()
        {
            if (_owner == null)
            {
                return;
            }
            if (_analyticsReady) {
                QuaveBex.analytics.AnalyticsClient.Instance.FireAndForgetSendEvent("/general/timer", "timer-timer-removed");
            }
            _owner.Remove(this);
            // Runs after removal, so if the deleted timer was the active one, the owner sees a
            // different active item and can raise its change event.
            _owner.CheckActiveItemChanged();
        }

        public int StartTimeH
        {
            get
            {
                return _startH;
            }
            set
            {
                _startH = value;
                NormalizeEndTimes();
                // An empty property name marks every property as changed. This refreshes bindings
                // to StartTime and EndTime, which derive from the hour and minute fields.
                NotifyPropertyChanged("");
            }
        }

        public int StartTimeM
        {
            get
            {
                return _startM;
            }
            set
            {
                _startM = value;
                NormalizeEndTimes();
                NotifyPropertyChanged("");
            }
        }

        private void NormalizeEndTimes()
        {
            // Pulls the end up to the start when the end is earlier. For example, start 10:30 with
            // end 09:00 gives end 10:30. No range check is applied to hours or minutes.
            if ((_endH < _startH) | ((_endH == _startH) & (_endM < _startM)))
            {
                _endH = _startH;
                _endM = _startM;
            }
        }

        public string StartTime
        {
            get
            {
                return StartTimeH.ToString("D2") + ":" + StartTimeM.ToString("D2");
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                else
                {
                    // Only the first two parts are used: "08:30:15" sets 8 and 30. A string
                    // without a colon is ignored entirely.
                    string[] components = value.Split(':');
                    if (components.Length > 1)
                    {
                        int temp;
                        // Each part is parsed on its own, so "08:xx" sets the hour to 8 and keeps
                        // the old minute.
                        if (int.TryParse(components[0], out temp))
                        {
                            _startH = temp;
                        }
                        if (int.TryParse(components[1], out temp))
                        {
                            _startM = temp;
                        }
                        // Unlike the StartTimeH and StartTimeM setters, this path also sends a
                        // "time-changed" analytics event once the timer is ready.
                        NormalizeEndTimes();
                        if (_analyticsReady) {
                            QuaveBex.analytics.AnalyticsClient.Instance.FireAndForgetSendEvent("/general/timer", "timer-time-changed");
                        }
                        NotifyPropertyChanged("");
                    }
                }
            }
        }

        public int EndTimeH
        {
            get
            {
                return _endH;
            }
            set
            {
                _endH = value;
                NormalizeStartTimes();
                NotifyPropertyChanged("");
            }
        }

        public int EndTimeM
        {
            get
            {
                return _endM;
            }
            set
            {
                _endM = value;
                NormalizeStartTimes();
                NotifyPropertyChanged("");
            }
        }

        public string EndTime
        {
            get
            {
                return EndTimeH.ToString("D2") + ":" + EndTimeM.ToString("D2");
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                else
                {
                    string[] components = value.Split(':');
                    if (components.Length > 1)
                    {
                        int temp;
                        if (int.TryParse(components[0], out temp))
                        {
                            _endH = temp;
                        }
                        if (int.TryParse(components[1], out temp))
                        {
                            _endM = temp;
                        }
                        // Here the start moves, not the end: setting end 07:00 on a 08:00 start
                        // pulls the start back to 07:00.
                        NormalizeStartTimes();
                        if (_analyticsReady) {
                            QuaveBex.analytics.AnalyticsClient.Instance.FireAndForgetSendEvent("/general/timer", "timer-time-changed");
                        }
                        NotifyPropertyChanged("");
                    }
                }
            }
        }


        private void NormalizeStartTimes()
        {
            // The mirror of NormalizeEndTimes. It uses the same comparison but overwrites the
            // start with the end.
            if ((_endH < _startH) | ((_endH == _startH) & (_endM < _startM)))
            {
                _startH = _endH;
                _startM = _endM;
            }
        }

        public Color Light
        {
            get
            {
                return _lightBrush.Color;
            }
            set
            {
                // Mutates the shared brush, so anything bound to LightBrush sees the new color
                // without the brush being replaced.
                _lightBrush.Color = value;
                // The owner compares the active item's color with its last snapshot, so a color
                // change on the active timer raises its change event.
                _owner.CheckActiveItemChanged();
                NotifyPropertyChanged("");
            }
        }

        public SolidColorBrush LightBrush
        {
            get
            {
                return _lightBrush;
            }
            set
            {
                // A null brush is ignored, so the timer always keeps a brush whose color Light and
                // SaveToSettings can read.
                if (value == null)
                {
                    return;
                }
                if (_analyticsReady) {
                    QuaveBex.analytics.AnalyticsClient.Instance.FireAndForgetSendEvent("/general/timer", "timer-selected-color-changed");
                }
                _lightBrush = value;
                _owner.CheckActiveItemChanged();
            }
        }

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                // Only a real change notifies. This keeps repeated ActivateByTime passes from
                // firing owner checks for timers whose state did not change.
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged("IsActive");
                    _owner.CheckActiveItemChanged();
                }
            }
        }
    }
}

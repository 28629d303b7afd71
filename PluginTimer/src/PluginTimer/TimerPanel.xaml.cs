/*
 * Code-behind for the timer panel. It fills the start and end time drop-downs with allowed values,
 * handles the start, stop and add commands, and drives activation from the wall clock. A
 * one-second dispatcher timer calls TimersList.ActivateByTime with the current hour and minute,
 * but only while IsRunning is set by the plugin. The separate running flag on the list decides
 * whether activity changes are reported. Settings round-trip through GetSettings and
 * ApplySettings, which store the timers plus a 1 or 0 for the running state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using QuaveBex.PluginContracts;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PluginTimer
{
    public partial class TimerPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Interval is one second. Ticks only re-evaluate which timer is active and change nothing
        /// else.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer dispatcherTimer;

        private TimersList _timers;
        public TimersList timers
        {
            get
            {
                // Created lazily. Methods below use _timers directly, so they rely on this getter
                // having run once, as PluginTimer.Load does.
                if (_timers == null)
                {
                    _timers = new TimersList();
                }
                return _timers;
            }
            set
            {
                _timers = value;
            }
        }

        public TimerPanel()
        {
            InitializeComponent();
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // Set after the handler is attached, but the timer only starts in StartTimer.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }

        private Color FCustomColor;

        public Color CustomColor
        {
            get { return FCustomColor; }
            set {
                FCustomColor = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void ComboBoxStart_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            string Val = "";
            try
            {
                // Read before the items are rebuilt so the current time can be selected again. A
                // missing or unexpected DataContext leaves Val empty, and the selection is
                // cleared.
                Val = ((LightTimer)comboBox.DataContext).StartTime;
            }
            catch { }
            FillInComboboxWithTimes(comboBox, true);
            TimerPanel.SetComboboxText(comboBox, Val);
        }

        private static void SetComboboxText(ComboBox cmb, string s)
        {
            int i = -1;
            for (int j = 0; j < cmb.Items.Count; j++)
            {
                ComboBoxItem itm = cmb.Items[j] as ComboBoxItem;
                // Matching is by exact text, so a time not on the offered grid, such as a
                // hand-entered "08:05", leaves nothing selected.
                if (itm.Content.ToString() == s)
                {
                    i = j;
                    break;
                }
            }
            // Stays -1 when there is no match, which clears the selection.
            cmb.SelectedIndex = i;
        }

        private void FillInComboboxWithTimes(ComboBox cmb, bool IsSelectingStartTime)
        {
            List<string> times;
            cmb.Items.Clear();
            // The list decides which times are offered. The combo box only turns each string into
            // an item.
            times = _timers.GenerateTimeSelection((LightTimer)cmb.DataContext, IsSelectingStartTime);
            foreach (string s in times)
            {
                ComboBoxItem itm = new ComboBoxItem();
                itm.Content = s;
                cmb.Items.Add(itm);
            }
        }

        private void ComboBoxEnd_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            string Val = "";
            try
            {
                Val = ((LightTimer)(comboBox.DataContext)).EndTime;
            }
            catch { }
            FillInComboboxWithTimes(comboBox, false);
            TimerPanel.SetComboboxText(comboBox, Val);
        }

        public static readonly RoutedUICommand StartTimerCommand = new RoutedUICommand();

        private void StartTimerCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void StartTimerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StartTimer();
        }

        public bool IsRunning { get; set; }

        public void StartTimer()
        {
            if (_analyticsReady) {
                QuaveBex.analytics.AnalyticsClient.Instance.FireAndForgetSendEvent("/general/timer", "timer-started");
            }
            _timers.IsRunning = true;
            // Ticks once immediately so activation does not lag up to a second behind the start.
            dispatcherTimer_Tick(dispatcherTimer, EventArgs.Empty);
            dispatcherTimer.Start();
            btnStop.Visibility = System.Windows.Visibility.Visible;
            btnStart.Visibility = System.Windows.Visibility.Collapsed;
        }

        public static readonly RoutedUICommand StopTimerCommand = new RoutedUICommand();

        private void StopTimerCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void StopTimerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StopTimer();
        }

        public void StopTimer()
        {
            if (_analyticsReady) {
                QuaveBex.analytics.AnalyticsClient.Instance.FireAndForgetSendEvent("/general/timer", "timer-stopped");
            }
            // Clearing the list's flag deactivates every timer and raises ActiveChanged even
            // though reporting is otherwise off, so the light goes to black.
            _timers.IsRunning = false;
            dispatcherTimer.Stop();
            btnStop.Visibility = System.Windows.Visibility.Collapsed;
            btnStart.Visibility = System.Windows.Visibility.Visible;
        }

        public static readonly RoutedUICommand AddTimerCommand = new RoutedUICommand();

        private void AddTimerCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void AddTimerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_analyticsReady) {
                QuaveBex.analytics.AnalyticsClient.Instance.FireAndForgetSendEvent("/general/timer", "timer-timer-added");
            }
            // A new timer spans 00:00 to 00:00. ActivateByTime treats a zero-length window as
            // never active, so it stays off until its times are edited. Light is set first and
            // calls the list's check before the timer is added.
            _timers.Add(new LightTimer(_timers) { Light = Colors.Red, StartTimeH = 0, StartTimeM = 0, EndTimeH = 0, EndTimeM = 0 });
        }


        private void dispatcherTimer_Tick(Object sender, EventArgs e)
        {
            // This is the panel's IsRunning, set by PluginTimer.Start and Pause, not the list's
            // running flag.
            if (!IsRunning)
            {
                return;
            }
            ActivateTimerByCurrentTime();
        }

        private void ActivateTimerByCurrentTime()
        {
            // Hour and minute are read in separate calls to DateTime.Now, so a minute rollover
            // between them can pair values from two different minutes.
            int h = DateTime.Now.Hour;
            int m = DateTime.Now.Minute;
            _timers.ActivateByTime(h, m);
        }

        public PluginSettings GetSettings()
        {
            PluginSettings settings = new PluginSettings();

            _timers.SaveToSettings(settings);

            if (_timers.IsRunning)
            {
                // Stored as an int, which ApplySettings casts back.
                settings.Add("IsRunning", 1);
            }
            else
            {
                settings.Add("IsRunning", 0);
            }

            return settings;
        }

        public void ApplySettings(PluginSettings settings)
        {
            timers.LoadFromSettings(settings);
            // Without the key, the running state is left as it was.
            if (settings.TryGetValue("IsRunning", out var isRunning))
            {
                if (((int)isRunning) == 1)
                {
                    StartTimer();
                    // The immediate tick inside StartTimer is skipped while the panel's IsRunning
                    // is still false during Load, so activation is run directly here.
                    ActivateTimerByCurrentTime();
                }
                else
                {
                    StopTimer();
                }
            }
            // Set last, so the start or stop caused by loading sends no analytics.
            _analyticsReady = true;
        }

        private void StartTimeComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs the drop-down fill on load so the box shows the timer's current value before it
            // is ever opened.
            ComboBoxStart_DropDownOpened(sender, e);
        }

        private void EndTimeComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBoxEnd_DropDownOpened(sender, e);
        }

        /// <summary>
        /// Analytics-Suppression.
        /// </summary>
        private bool _analyticsReady;

    }
}

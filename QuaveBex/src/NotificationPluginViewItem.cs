/*
 * Wraps one notification plugin for the UI and reports its alerts to the owning list. While
 * Enabled is true, a DispatcherTimer polls the plugin every NotifyInterval seconds through its
 * synchronous and asynchronous checks. The plugin can also push Notify, NotifyError and
 * SettingsChanged events, which are marshalled onto the UI thread. Polled and pushed alerts both
 * pass through RaiseOwnerPluginNotification, which sends telemetry and hands PatternID to the
 * owner. Plugin must be assigned before Enabled, Name, DisplayText, Thumb or a timer tick are
 * used, because they all dereference it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Threading;
using QuaveBex.PluginContracts;
using System.Windows.Input;
using System.IO;
using System.Reflection;
using QuaveBex.insights;
using QuaveBex.utils;

namespace QuaveBex
{
    public class NotificationPluginViewItem : INotifyPropertyChanged
    {
        private NotificationPluginsList _owner;
        private INotificationPlugin _plugin;

        private string _id;
        private int _notifyInterval;
        private bool _enabled;
        private int _patternID;
        private bool _wasError;
        private string _lastError;
        private DispatcherTimer dispatcherTimer;

        public event PropertyChangedEventHandler PropertyChanged;

        public NotificationPluginViewItem(NotificationPluginsList owner)
        {
            _owner = owner;
            // The owner hears every property change, including the all-properties change raised
            // after configuration.
            PropertyChanged += _owner.OnPluginPropertyChanged;
            // The timer gets its period from NotifyInterval and only starts when Enabled becomes
            // true.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
        }

        async void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while the checks run, so a slow async check cannot overlap the
            // next tick.
            dispatcherTimer.IsEnabled = false;
            // Errors are cleared first so the flags describe this tick only. If both checks fail,
            // the async check's message overwrites the sync one.
            WasError = false;
            LastError = "";

            // First, try the synchronous check
            try
            {
                // A plugin may implement either check; NotImplementedException means that check is
                // unsupported. If both checks report true, two notifications are raised in one
                // tick.
                if (Plugin.CheckNotification())
                {
                    RaiseOwnerPluginNotification();
                }
            }
            catch (NotImplementedException)
            {
                // ignore — plugin doesn't implement sync check
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                WasError = true;
            }

            // Then, try the asynchronous check
            try
            {
                // The plugin call runs on the thread pool so it does not block the UI. The await
                // resumes on the dispatcher, so the properties below are set on the UI thread.
                if (await Task.Run(() =>
                {
                    return Plugin.CheckNotificationAsync();
                }))
                {
                    RaiseOwnerPluginNotification();
                }
            }
            catch (NotImplementedException)
            {
                // ignore — plugin doesn't implement async check either
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                WasError = true;
            }

            // The timer is re-armed only if the item is still enabled, so disabling it during a
            // check leaves it stopped.
            dispatcherTimer.IsEnabled = Enabled;
        }

        private void RaiseOwnerPluginNotification()
        {
            // An item that has been removed from its owner raises nothing, even if its plugin
            // still fires events. Telemetry is fire-and-forget and uses the lowercased plugin name
            // and a tag such as "pattern-3" for PatternID 3.
            if (_owner != null && _owner.Contains(this))
            {
                // send telemetry on notification that actually get called to the user
                InsightsClient.Instance.CollectAlert(
                    _plugin.Name.ToLowerInvariant(),
                    $"pattern-{PatternID}"
                ).Forget();

                // call user interface handler
                _owner.RaisePluginNotification(PatternID);
            }
        }

        /// <summary>
        /// An empty name, as passed by ConfigureItem, tells WPF bindings that every property may
        /// have changed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private RelayCommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                // The command is created on first read and then reused.
                if (_deleteCommand == null)
                {
                    _deleteCommand = new RelayCommand((param) =>
                    {
                        DeleteItem();
                    });
                }

                return _deleteCommand;
            }
        }

        /// <summary>
        /// Disabling first runs Plugin.Disable and stops the timer before the item leaves the list,
        /// and the shortened list is then saved. Nothing happens without an owner.
        /// </summary>
        private void DeleteItem()
        {
            if (_owner != null)
            {
                Enabled = false;
                _owner.Remove(this);
                _owner.SavePlugins();
            }
        }

        private RelayCommand _enableCommand;
        public ICommand EnableCommand
        {
            get
            {
                if (_enableCommand == null)
                {
                    _enableCommand = new RelayCommand((param) =>
                    {
                        EnableItem();
                    });
                }

                return _enableCommand;
            }
        }

        /// <summary>
        /// The Enabled setter does the work, so a failed Plugin.Enable leaves the item disabled.
        /// </summary>
        private void EnableItem()
        {
            Enabled = true;
        }

        private RelayCommand _disableCommand;
        public ICommand DisableCommand
        {
            get
            {
                if (_disableCommand == null)
                {
                    _disableCommand = new RelayCommand((param) =>
                    {
                        DisableItem();
                    });
                }

                return _disableCommand;
            }
        }

        private void DisableItem()
        {
            Enabled = false;
        }

        private RelayCommand _configureCommand;
        public ICommand ConfigureCommand
        {
            get
            {
                if (_configureCommand == null)
                {
                    _configureCommand = new RelayCommand((param) =>
                    {
                        ConfigureItem();
                    });
                }

                return _configureCommand;
            }
        }

        /// <summary>
        /// A fresh settings object is passed by reference so the plugin can fill or replace it,
        /// with the main form as the dialog owner. The result is stored under this item's ID, and
        /// every binding is then refreshed.
        /// </summary>
        private void ConfigureItem()
        {
            NotificationPluginSettings settings = new NotificationPluginSettings();

            Plugin.Configure(ref settings, App.mainForm);
            LuxSettings.WriteNotificationPluginSettings(ID, settings);
            NotifyPropertyChanged("");
        }

        private void OnNotifyError(object sender, EventArgs e)
        {
            // Plugins may raise this from any thread, and Invoke blocks until the UI thread has
            // applied it. An empty description clears the error state.
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                var errorDesc = (e as NotifyErrorEventArgs).errorDescription;
                if (errorDesc != "")
                {
                    WasError = true;
                    LastError = errorDesc;
                }
                else
                {
                    WasError = false;
                    LastError = "";
                }
            }));
        }

        private void OnNotification(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                // Pushed alerts pass through the same owner check and telemetry as polled ones.
                RaiseOwnerPluginNotification();
            }));
        }

        private void OnPluginSettingsChanged(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                // Stored under the connection's ID, where ConfigureItem and loading keep them.
                LuxSettings.WriteNotificationPluginSettings(ID,
                    (e as NotificationSettingsChangedEventArgs).settings);
            }));
        }

        public string ID
        {
            get { return _id; }
            set
            {
                _id = value;
                NotifyPropertyChanged("ID");
            }
        }

        public INotificationPlugin Plugin
        {
            get { return _plugin; }
            set
            {
                // Wiring the events here makes pushed notifications, errors and settings changes
                // go through this item.
                _plugin = value;
                _plugin.NotifyError += OnNotifyError;
                _plugin.Notify += OnNotification;
                _plugin.SettingsChanged += OnPluginSettingsChanged;
            }
        }

        public string Name
        {
            get { return Plugin.Name; }
        }

        public string DisplayText
        {
            get { return Plugin.DisplayText; }
        }

        public string CombinedText
        {
            // For example, DisplayText "Inbox" and Name "Mail" give "Inbox (Mail)".
            get { return $"{DisplayText} ({Name})"; }
        }

        public bool WasError
        {
            get { return _wasError; }
            set
            {
                // Notification fires only on a real change, and LastError does the same.
                if (_wasError != value)
                {

                    _wasError = value;
                    NotifyPropertyChanged("WasError");
                }
            }
        }

        public string LastError
        {
            get { return _lastError; }
            set
            {
                if (_lastError != value)
                {
                    _lastError = value;
                    NotifyPropertyChanged("LastError");
                }
            }
        }

        public int NotifyInterval
        {
            get { return _notifyInterval; }
            set
            {
                bool changed = _notifyInterval != value;
                _notifyInterval = value;
                // The interval is in whole seconds, so 30 gives a 30-second poll. It is reapplied
                // even when unchanged, but the change is only announced when the value differs.
                dispatcherTimer.Interval = new TimeSpan(0, 0, _notifyInterval);
                if (changed)
                {
                    NotifyPropertyChanged("NotifyInterval");
                }
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value != _enabled)
                {
                    // If Plugin.Enable returns false, the value reverts to false. The Enabled
                    // change is still announced so bindings that showed true are corrected, and
                    // the timer follows the final state.
                    _enabled = value;
                    // Enable call
                    if (_enabled)
                    {
                        if (!Plugin.Enable())
                        {
                            _enabled = false;
                        }
                    }
                    // Disable call
                    else
                    {
                        Plugin.Disable();
                    }
                    // Handle timer
                    if (_enabled)
                    {
                        dispatcherTimer.Start();
                    }
                    else
                    {
                        dispatcherTimer.Stop();
                    }

                    NotifyPropertyChanged("Enabled");
                }
            }
        }

        public int PatternID
        {
            get { return _patternID; }
            set
            {
                if (_patternID != value)
                {
                    _patternID = value;
                    NotifyPropertyChanged("PatternID");
                }
            }
        }

        public ImageSource Thumb
        {
            get
            {
                // The image is looked up in the plugin's own assembly as "<assembly simple
                // name>.thumb.png", for example "Foo.thumb.png". Null means there is no thumbnail,
                // and every read builds a new bitmap.
                Assembly thisAssembly = Plugin.GetType().Assembly;
                System.IO.Stream resourceStream = thisAssembly.GetManifestResourceStream(thisAssembly.GetName().Name + ".thumb.png");
                if (resourceStream == null)
                {
                    return null;
                }
                else
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = resourceStream;
                    bitmapImage.EndInit();

                    return bitmapImage;
                }
            }
        }
    }
}

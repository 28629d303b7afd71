/*
 * Builds the main window and keeps its connection status line in step with every device source.
 * The constructor renders the side pages off screen, sends a start-up analytics event and
 * subscribes to Luxafor, Bluetooth, BusyTag and Signal events, the color mediators and a
 * messenger. All device events funnel through DeviceChanged, DongleDataChanged or
 * BluetoothBatteryChanged, which marshal onto the UI thread and call UpdateLuxaforStatus.
 * UpdateLuxaforStatus sets the label, status icon, battery bar and RSSI panel, and tells the
 * device monitor how often to rescan. The remaining handlers redraw tray menu color icons, refresh
 * the plugin menus and hide rather than close the window.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using QuaveBex.analytics;
using QuaveBex.auth;
using QuaveBex.bluetooth;
using QuaveBex.forms;
using QuaveBex.insights;
using QuaveBex.lux;
using QuaveBex.toast;
using QuaveBex.utils;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Color = System.Windows.Media.Color;

namespace QuaveBex;

/// <summary>
///    Interaction logic for MainWindow.xaml
/// </summary>
[ObservableRecipient]
[ObservableObject]
public partial class MainWindow : IRecipient<BusyTagBridge.Messages.DeviceStatusMessage>
{
    /// <summary>
    /// Sent unchanged as WindowsDirectLinkVersion in the start-up analytics event.
    /// </summary>
    private const bool DirectLinkVersion = false;
    /// <summary>
    /// The Win32 per-monitor-aware v2 DPI awareness context value, passed to
    /// SetProcessDpiAwarenessContext at the top of the constructor.
    /// </summary>
    private const int DpiAwarenessContextPerMonitorAwareV2 = -4;

    private readonly Updates.Updater _updater;
    /// <summary>
    /// While true, frmMain_Closing cancels the close and only hides the window, so the app keeps
    /// running in the tray.
    /// </summary>
    public bool HideOnClose = true;

    private readonly LuxDeviceMonitor _deviceMonitor;
    private readonly BusyTagBridge.BusyTagAdapter _busyTagAdapter;
    private readonly Devices.SignalBridge.SignalAdapter _signalAdapter;
    /// <summary>
    /// Last text received from a BusyTag DeviceStatusMessage, shown after the BusyTag updating and
    /// initializing labels.
    /// </summary>
    private string _busyTagStatusMessage = "";

    /// <summary>
    /// Pages rendered ahead of use; each is dropped five seconds after it loads, or at once when
    /// the toolbar selects it.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<UserControl> _preloadedPages = null!;

    [ObservableProperty]
    private UserControl _currentPage = null!;

    [DllImport("user32.dll", EntryPoint = "SetProcessDpiAwarenessContext", SetLastError = true)]
    internal static extern bool SetProcessDpiAwarenessContext(int dpiContext);

    public ToastManager ToastManager { get; }
    public MainToolbar Toolbar { get; }

    public PageGeneral PageGeneral { get; } = new();
    public PageNotifications PageNotifications { get; } = new();
    public PageInsights PageInsights { get; } = new();
    public PageSettings PageSettings { get; } = new();
    public PageHelp PageHelp { get; }

    public MainWindow()
    {
        SetProcessDpiAwarenessContext(DpiAwarenessContextPerMonitorAwareV2);
        // With StartMinimized set the window starts hidden, so Window_Loaded does not run until it
        // is first shown.
        Visibility = LuxSettings.StartMinimized ? Visibility.Hidden : Visibility.Visible;

        _updater = new Updates.Updater(this);
        PageHelp = new PageHelp(_updater);

        // Messenger must be assigned before IsActive is set, because activating the recipient
        // registers the IRecipient message handler on whichever messenger is current.
        Messenger = WeakReferenceMessenger.Default;
        IsActive = true;
        CurrentPage = PageGeneral;
        // The general page is shown first, so only the other four pages are preloaded.
        PreloadedPages = [PageNotifications, PageInsights, PageSettings, PageHelp];

        Toolbar = new MainToolbar(this);
        Toolbar.SelectionChanged += OnToolbarSelectionChanged;

        ToastManager = ToastManager.Instance;

        // InitializeComponent must run before anything that touches named XAML elements such as
        // miSolidColor or labelStatus.
        InitializeComponent();
        LoadPages();

        // The app version falls back to "Missing" when the assembly has no version.
        AnalyticsClient.Instance.FireAndForgetSendProperty("/", new AppInitializedDto
        {
            WindowsAppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Missing",
            WindowsOsVersion = Environment.OSVersion.Version.ToString(),
            WindowsDirectLinkVersion = DirectLinkVersion,
        });

        var insights = InsightsClient.Instance;
        var auth0 = Authentication.Instance;

        // Every device source below ends in DeviceChanged, which rebuilds the whole status
        // display, not just the part that changed.
        LuxControl.Instance.DeviceChanged += DeviceChanged;
        BluetoothManager.Instance.DevicesChanged += DeviceChanged;
        _busyTagAdapter = BusyTagBridge.BusyTagAdapter.Instance;
        _busyTagAdapter.DeviceChanged += DeviceChanged;
        // A small service provider that supplies the HttpClient factory and Serilog-backed logger
        // the Signal adapter needs.
        var services = new Microsoft.Extensions.DependencyInjection.ServiceCollection()
            .AddHttpClient()
            .AddLogging(loggingBuilder => loggingBuilder.AddSerilog())
            .BuildServiceProvider();

        var httpClientFactory = services.GetRequiredService<System.Net.Http.IHttpClientFactory>();
        using var loggerFactory = new Serilog.Extensions.Logging.SerilogLoggerFactory(Serilog.Log.Logger);
        _signalAdapter = new Devices.SignalBridge.SignalAdapter(
            httpClientFactory,
            services.GetRequiredService<Microsoft.Extensions.Logging.ILogger<Devices.SignalBridge.SignalAdapter>>());
        _signalAdapter.DeviceChanged += DeviceChanged;
        ConfigManager.Instance.SignalControlEnabledChanged += DeviceChanged;
        LuxControl.Instance.DongleDataChanged += DongleDataChanged;
        BluetoothManager.Instance.BatteryChanged += BluetoothBatteryChanged;

        // UpdateLuxaforStatus switches this monitor between frequent and infrequent scanning.
        _deviceMonitor = new LuxDeviceMonitor(Dispatcher);

        // Paints each tray solid-color item icon at 16 by 16 with the currently selected solid
        // color.
        foreach (MenuItem item in miSolidColor.Items)
        {
            IconMetaProperties.RefreshSolidColorMenuItemIcon(LuxLight.SelectedSolidColor, (System.Windows.Controls.Image)item.Icon, 16, 16);
        }

        // The colorblind menu items are painted with the same selected solid color.
        foreach (MenuItem item in miColorblindColor.Items)
        {
            IconMetaProperties.RefreshSolidColorMenuItemIcon(LuxLight.SelectedSolidColor, (System.Windows.Controls.Image)item.Icon, 16, 16);
        }

        LuxLight.OnLightSet += OnLightSetEvent;
        LuxCustomColorMediator.OnColorSet += OnCustomColorChanged;
        CustomColorSettings.ApplyToMediator(false);

        PageGeneral.PaneColor.SetCurrentPresence(null);
        PageGeneral.PaneColorblind.SetCurrentPresence();

        PageGeneral.LoadPlugins();
        PageNotifications.LoadPlugins();

        // A window started minimized never loads, so the tray menus are filled here too.
        RefreshFeaturesMenu();
        RefreshNotificationsMenu();
    }

    private void LoadPages()
    {
        // Iterates a snapshot, because PageOnLoaded and the toolbar remove pages from the
        // collection later.
        foreach (var page in PreloadedPages.ToList())
        {
            page.ApplyTemplate();

            // Update for for-allocating measure/arrange calcs
            page.UpdateLayout();

            // Each page is removed from the preloaded set five seconds after it first loads.
            page.Loaded += PageOnLoaded;
        }
    }

    /// <summary>
    /// If the toolbar has already removed the page, or Loaded fires again later, Remove just
    /// returns false and nothing changes.
    /// </summary>
    private async void PageOnLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not UserControl page) return;

        // Get rid of rendered pages in 5 seconds
        await Task.Delay(TimeSpan.FromSeconds(5));

        PreloadedPages.Remove(page);
    }

    private void DongleDataChanged(object? sender, DongleDataChangedArgs e)
    {
        // Invoke runs the update synchronously on the UI thread, because these events may arrive
        // on other threads. No rescan is requested, since the event already reflects current
        // state.
        Dispatcher.Invoke(() => UpdateLuxaforStatus(false, dongleDataChangedArgs: e));
    }

    private void BluetoothBatteryChanged(object? sender, BatteryChangedArgs e)
    {
        Dispatcher.Invoke(() => UpdateLuxaforStatus(false, batteryChangedArgs: e));
    }

    private void DeviceChanged()
    {
        Dispatcher.Invoke(() => UpdateLuxaforStatus(false));
    }

    /// <summary>
    /// The spinner, checkmark and error icon are kept mutually exclusive; each case shows exactly
    /// one of them.
    /// </summary>
    private void SetStatusIcon(StatusIconType icon)
    {
        switch (icon)
        {
            case StatusIconType.Error:
                spinnerStatus.Visibility = Visibility.Collapsed;
                checkmarkConnected.Visibility = Visibility.Collapsed;
                iconError.Visibility = Visibility.Visible;
                break;

            case StatusIconType.Ok:
                spinnerStatus.Visibility = Visibility.Collapsed;

                // The checkmark animation starts only when the checkmark goes from hidden to
                // visible, so repeated Ok calls do not replay it.
                if (checkmarkConnected.Visibility != Visibility.Visible)
                {
                    checkmarkConnected.Visibility = Visibility.Visible;
                    ((Storyboard)Resources["AnimateCheckbox"]).Begin(checkmarkConnected);
                }

                iconError.Visibility = Visibility.Collapsed;
                break;

            case StatusIconType.Waiting:
                spinnerStatus.Visibility = Visibility.Visible;
                checkmarkConnected.Visibility = Visibility.Collapsed;
                iconError.Visibility = Visibility.Collapsed;
                break;
        }
    }

    /// <summary>
    /// Only a true mustRescan triggers a full LuxControl scan. The battery and dongle arguments are
    /// only present when the call comes from those events; otherwise the battery display keeps its
    /// previous state.
    /// </summary>
    private void UpdateLuxaforStatus(bool mustRescan, BatteryChangedArgs? batteryChangedArgs = null, DongleDataChangedArgs? dongleDataChangedArgs = null)
    {
        if (mustRescan)
        {
            LuxControl.Instance.Scan();
        }

        // Bluetooth and Signal devices are counted only when LuxControl reports a device.
        // Otherwise the no-device branch runs even if those adapters have connections.
        if (LuxControl.Instance.DeviceFound())
        {
            // A BusyTag adds one to the Luxafor count. For example, 1 dongle device, a BusyTag, 0
            // BLE and 2 connected Signal devices give 4, so the label reads "4 devices connected".
            var luxaforDevices = LuxControl.Instance.ConnectedDevices.Count + (LuxControl.Instance.HasBusyTag() ? 1 : 0);
            var bleDevices = BluetoothManager.Instance.ConnectedDevices.Count;
            var signalDevices = _signalAdapter.Devices.Filter(d => d.Connected).Count();
            var totalDevices = luxaforDevices + bleDevices + signalDevices;

            if (totalDevices == 1)
            {
                // The guards are tested top to bottom and the first match wins, so a pure
                // Bluetooth device outranks a dongle, which outranks colorblind, and so on.
                switch (LuxControl.Instance)
                {
                    case var _ when LuxControl.Instance.HasPureBluetooth():
                        labelStatus.Content = "Bluetooth device connected";
                        break;

                    case var _ when LuxControl.Instance.HasBluetooth():
                        labelStatus.Content = "Bluetooth dongle connected";
                        break;

                    case var _ when LuxControl.Instance.HasColorblind():
                        labelStatus.Content = "Colorblind device connected";

                        // For a single colorblind device, the colorblind plugin is activated when
                        // the last active plugin was the solid-color one or no plugin is active.
                        if (LuxSettings.LastActivePlugin == PageGeneral.liSolidColor.Name
                            || PageGeneral.ActivePlugin == null)
                        {
                            PageGeneral.ActivePlugin = PageGeneral.liColorblindColor;
                        }

                        break;

                    case var _ when LuxControl.Instance.HasMute():
                        labelStatus.Content = "Mute button connected";
                        break;

                    case var _ when LuxControl.Instance.HasBusyTag():
                        // Updating takes precedence over initializing, and both keep the spinner
                        // showing while BusyTag is busy.
                        if (_busyTagAdapter.UpdatingDevice)
                        {
                            SetStatusIcon(StatusIconType.Waiting);
                            labelStatus.Content = "BusyTag device updating: " + _busyTagStatusMessage;
                        }
                        else if (!_busyTagAdapter.DeviceInitialized)
                        {
                            SetStatusIcon(StatusIconType.Waiting);
                            // The colon and message are added only when the message is not blank.
                            // An empty message gives just "BusyTag device initializing".
                            labelStatus.Content = "BusyTag device initializing" + (string.IsNullOrWhiteSpace(_busyTagStatusMessage) ? "" : ": " + _busyTagStatusMessage);
                        }
                        else if (_busyTagAdapter.DeviceInitialized)
                        {
                            SetStatusIcon(StatusIconType.Ok);
                            labelStatus.Content = "BusyTag device connected";
                        }
                        else
                        {
                            labelStatus.Content = "BusyTag device pending";
                        }
                        break;

                    case var _ when LuxControl.Instance.HasSignal():
                        // The label depends on the Signal ControlEnabled setting, whose change
                        // event also triggers this refresh.
                        labelStatus.Content = ConfigManager.Instance.ConfigModel.Signal.ControlEnabled
                            ? "Signal device connected"
                            : "Signal device connected - control disabled";
                        break;

                    default:
                        labelStatus.Content = "Flag device connected";
                        break;
                }

                if (LuxControl.Instance.HasPureBluetooth())
                {
                    // Pure Bluetooth devices never show RSSI, and their battery bar is redrawn
                    // only on a battery event.
                    PageHelp.RssiPanel.Visibility = Visibility.Collapsed;

                    if (batteryChangedArgs is not null)
                    {
                        BatteryIndicator.Visibility = Visibility.Visible;
                        // The bar width is 0.4 times the reported level, so a level of 100 gives
                        // 40 and a level of 50 gives 20.
                        BatteryLevelRectangle.Width = 0.4 * batteryChangedArgs.BatteryLevel;
                        BatteryLevelRectangle.Fill = batteryChangedArgs.BatteryStatus switch
                        {
                            BatteryStatus.Charging => System.Windows.Media.Brushes.LightBlue,
                            BatteryStatus.Full => System.Windows.Media.Brushes.LightGreen,
                            _ => System.Windows.Media.Brushes.White,
                        };
                    }
                }
                else if (LuxControl.Instance.HasBluetooth())
                {
                    // For a dongle, battery and RSSI change only on dongle data. When no paired
                    // device is present, both are hidden.
                    if (dongleDataChangedArgs is not null)
                    {
                        if (!dongleDataChangedArgs.DevicePresent)
                        {
                            BatteryIndicator.Visibility = Visibility.Collapsed;
                            PageHelp.RssiPanel.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            BatteryIndicator.Visibility = Visibility.Visible;
                            PageHelp.RssiPanel.Visibility = Visibility.Visible;
                            // Shows the raw RSSI number followed by "dBm", for example -60 becomes
                            // "-60 dBm".
                            PageHelp.RssiLabel.Text = $"{dongleDataChangedArgs.Rssi} dBm";
                            BatteryLevelRectangle.Width = 0.4 * dongleDataChangedArgs.BatteryLevel;
                            BatteryLevelRectangle.Fill = dongleDataChangedArgs.BatteryStatus switch
                            {
                                BatteryStatus.Charging => System.Windows.Media.Brushes.LightBlue,
                                BatteryStatus.Full => System.Windows.Media.Brushes.LightGreen,
                                _ => System.Windows.Media.Brushes.White,
                            };
                        }
                    }
                }
                else
                {
                    BatteryIndicator.Visibility = Visibility.Collapsed;
                    PageHelp.RssiPanel.Visibility = Visibility.Collapsed;
                }

                // BusyTag sets its own icon in the switch above, so it is skipped here to keep the
                // spinner during updates.
                if (!LuxControl.Instance.HasBusyTag())
                {
                    SetStatusIcon(StatusIconType.Ok);
                }
            }
            else
            {
                // With several devices, or a count of zero while LuxControl still reports one, the
                // icon is Ok and battery and RSSI details are hidden.
                SetStatusIcon(StatusIconType.Ok);
                labelStatus.Content = $"{totalDevices} devices connected";

                if (signalDevices > 0 && !ConfigManager.Instance.ConfigModel.Signal.ControlEnabled)
                {
                    // For example, 3 devices with Signal control off reads "3 devices connected -
                    // Signal control disabled".
                    labelStatus.Content += " - Signal control disabled";
                }

                BatteryIndicator.Visibility = Visibility.Collapsed;
                PageHelp.RssiPanel.Visibility = Visibility.Collapsed;
            }

            // Scanning slows while a device is present and speeds up below when none is found.
            _deviceMonitor.SetScanIntervalInfrequent();
        }
        else
        {
            labelStatus.Content = "No devices connected... Waiting for device to be connected.";
            PageHelp.RssiPanel.Visibility = Visibility.Collapsed;
            BatteryIndicator.Visibility = Visibility.Collapsed;
            SetStatusIcon(StatusIconType.Waiting);
            _deviceMonitor.SetScanIntervalFrequent();
        }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // In the designer, no device scan or menu work is done.
        if (DesignerProperties.GetIsInDesignMode(this))
        {
            return;
        }

        // The first real load forces a LuxControl scan rather than trusting cached state.
        UpdateLuxaforStatus(true);

        RefreshFeaturesMenu();
        RefreshNotificationsMenu();
    }

    public void RefreshFeaturesMenu()
    {
        // Clearing Source before reassigning forces the CollectionViewSource to rebuild, because
        // assigning the same list instance again would not refresh it.
        if (FindResource("MenuPluginCollection") is CollectionViewSource view)
        {
            view.Source = null;
            view.Source = Plugins;
        }
    }

    public void RefreshNotificationsMenu()
    {
        if (FindResource("MenuNotificationPluginCollection") is CollectionViewSource view)
        {
            view.Source = null;
            view.Source = NotificationPlugins;
        }
    }

    private PluginsList Plugins => PageGeneral.Plugins;
    private NotificationPluginsList NotificationPlugins => PageNotifications.Plugins;

    #region Main window events

    /// <summary>
    /// The custom color, selected color and brightness are saved on every close attempt, including
    /// ones that only hide the window.
    /// </summary>
    private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        LuxSettings.CustomColor = LuxCustomColorMediator.CustomColor;
        LuxSettings.SelectedColor = LuxLight.SelectedSolidColor;
        LuxSettings.Brightness = LuxLight.Brightness;

        if (!HideOnClose)
        {
            return;
        }

        // Cancelling keeps the window alive, so it can be shown again from the tray.
        e.Cancel = true;
        Visibility = Visibility.Hidden;
    }

    #endregion

    #region System tray menu/events/functions

    private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Sizes are rounded to whole pixels before the icon is redrawn, so 15.6 becomes 16.
        var width = (int)Math.Round(e.NewSize.Width);
        var height = (int)Math.Round(e.NewSize.Height);

        IconMetaProperties.RefreshSolidColorMenuItemIcon(LuxLight.SelectedSolidColor, (System.Windows.Controls.Image)sender, width, height);
    }

    /// <summary>
    /// Repaints every solid-color and colorblind tray icon with the color just applied to the
    /// light.
    /// </summary>
    private void OnLightSetEvent(Color col)
    {
        foreach (MenuItem item in miSolidColor.Items)
        {
            IconMetaProperties.RefreshSolidColorMenuItemIcon(col, (System.Windows.Controls.Image)item.Icon, 0, 0);
        }

        foreach (MenuItem item in miColorblindColor.Items)
        {
            IconMetaProperties.RefreshSolidColorMenuItemIcon(col, (System.Windows.Controls.Image)item.Icon, 0, 0);
        }
    }

    private void OnCustomColorChanged(Color col, bool isActive)
    {
        // The new custom color is saved first, then written to the custom menu icon's color
        // properties, then the icon is redrawn.
        CustomColorSettings.SaveColor(col);

        var img = (System.Windows.Controls.Image)miCustom.Icon;
        var colorSolidColorBrush = new SolidColorBrush(col);
        img.SetValue(IconMetaProperties.IconColorProperty, colorSolidColorBrush);
        img.SetValue(IconMetaProperties.SendColorProperty, colorSolidColorBrush);
        IconMetaProperties.RefreshSolidColorMenuItemIcon(LuxLight.SelectedSolidColor, img, 0, 0);
        // The color is forwarded only when a plugin is active; otherwise the null checks skip it.
        Plugins?.ActivePlugin?.Plugin.SetCustomColor(col);
    }

    #endregion

    private void OnToolbarSelectionChanged(object? sender, UserControl selectedPage)
    {
        // The page leaves the preloaded set before it becomes CurrentPage, so it is not kept in
        // both places.
        PreloadedPages.Remove(selectedPage);
        CurrentPage = selectedPage;
    }

    private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // Shell execute opens the link with the system's default handler. Marking the event
        // handled stops the hyperlink from also navigating inside the window.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    /// <summary>
    /// Delivered through the messenger registered in the constructor. It stores the text, then
    /// reruns the same refresh used by device events so the BusyTag label shows it.
    /// </summary>
    public void Receive(BusyTagBridge.Messages.DeviceStatusMessage message)
    {
        _busyTagStatusMessage = message.Message;
        DeviceChanged();
    }
}

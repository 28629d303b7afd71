/*
 * Code-behind for a settings page that loads its start-up and webhook values from LuxSettings when
 * it is shown and writes each edit straight back. It starts or stops the incoming webhook listener
 * when that option is toggled, and restarts it when the port changes. It also lists Bluetooth,
 * Signal and BusyTag devices, rebuilding its bound lists and flags from the managers' change
 * events; the constructor subscribes to these events and then calls each handler once, so the
 * first view is already filled. Most edits end in a helper that sends an analytics event, but only
 * once _analyticsReady is set at the end of the Loaded handler, so values pushed into controls
 * during loading send nothing. The BusyTag section sends a built-in or user-picked image to the
 * device, and a busy flag disables both send commands while a transfer runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BusyTag.Lib;
using QuaveBex.analytics;
using QuaveBex.bluetooth;
using QuaveBex.BusyTagBridge;
using QuaveBex.BusyTagBridge.Helpers;
using QuaveBex.controls;
using QuaveBex.Devices.SignalBridge;
using QuaveBex.Devices.SignalBridge.Models;
using QuaveBex.Models;
using QuaveBex.utils;
using Microsoft.Win32;
using Serilog;

namespace QuaveBex;

[ObservableObject]
public partial class PageSettings
{
  private readonly ConfigManager _configManager;
  private readonly IncomingWebhooks _incomingWebhooks;
  /// <summary>
  /// Used directly throughout, on the assumption that BusyTagAdapter.Instance is set when the page
  /// is built.
  /// </summary>
  private readonly BusyTagAdapter? _busyTagAdapter;
  /// <summary>
  /// Stays null until InitSignalAdapterAsync finishes awaiting the adapter, which is why the Signal
  /// click handlers reach it through ?. .
  /// </summary>
  private SignalAdapter? _signalAdapter;
  public BluetoothManager? BluetoothManager { get; }
  /// <summary>
  /// Replaced with a new list on every refresh rather than changed in place, so a PropertyChanged
  /// on this name makes bindings read the new contents.
  /// </summary>
  public List<KnownDevicePair> KnownDevicePairs { get; private set; }
  public bool HasBluetoothDevices { get; private set; }
  public List<SignalDevice> SignalDevices { get; private set; }
  /// <summary>
  /// Recomputed on each read, so RefreshDevices raises its change notice alongside SignalDevices.
  /// </summary>
  public bool HasSignalDevices => SignalDevices.Count != 0;
  /// <summary>
  /// Builds an image path from the selected item, e.g. an ImageName.Value of "x" gives
  /// "/images/busytag/x.png"; the field attribute on _selectedBusytagItem re-raises this name
  /// whenever the selection changes.
  /// </summary>
  public string SelectedBusytagImage => "/images/busytag/" + SelectedBusytagItem.ImageName.Value + ".png";
  public bool HasBusyTagError => !string.IsNullOrWhiteSpace(BusyTagError);
  public List<BusyTagItem> BusyTagItems { get; }

  public PageSettings()
  {
    _configManager = ConfigManager.Instance;
    _incomingWebhooks = IncomingWebhooks.Instance;
    _busyTagAdapter = BusyTagAdapter.Instance;
    BluetoothManager = BluetoothManager.Instance;
    KnownDevicePairs = new List<KnownDevicePair>();
    SignalDevices = new List<SignalDevice>();
    // One item per entry of BusyTagImageName.List; the next line throws if that list is empty.
    BusyTagItems = BusyTagImageName.List.Select(name => new BusyTagItem(name.Name, name)).ToList();
    // Sets the backing field rather than the generated property, so no change notice fires before
    // the bindings exist; it has to be set before InitializeComponent because the bindings read
    // it.
    _selectedBusytagItem = BusyTagItems[0];

    InitializeComponent();

    // Both collections share one handler, because the known-pairs list depends on both of them.
    BluetoothManager.ConnectedDevices.CollectionChanged += OnDevicesChanged;
    BluetoothManager.PendingDevices.CollectionChanged += OnDevicesChanged;
    // Called once by hand with null arguments to set the initial flags and lists; the handler
    // never reads its arguments.
    OnDevicesChanged(this, null);
    _busyTagAdapter.DeviceChanged += OnBusyTagChanged;
    OnBusyTagChanged();
    // Not awaited: the constructor returns before the Signal adapter is ready, and SignalDevices
    // stays empty until RefreshDevices runs.
    InitSignalAdapterAsync().Forget();

    // The listener runs from program start when enabled.
    if (LuxSettings.IncomingWebhookEnabled)
      _incomingWebhooks.Start();
  }

  public bool SignalControlEnabled
  {
    get => _configManager.ConfigModel.Signal.ControlEnabled;
    set
    {
      // An unchanged value returns early, so there is no config save and no events fire.
      if (_configManager.ConfigModel.Signal.ControlEnabled == value) return;
      _configManager.ConfigModel.Signal.ControlEnabled = value;
      // The config is saved before listeners are told about the change, so anything reacting to
      // the event reads the stored value.
      _configManager.SaveConfig();
      OnPropertyChanged(nameof(SignalControlEnabled));
      _configManager.RaiseSignalControlEnabledChanged();
    }
  }

  private bool _busyTagFormatClicked;

  public bool BusyTagFormatClicked
  {
    get => _busyTagFormatClicked;
    private set
    {
      if (value == _busyTagFormatClicked) return;
      _busyTagFormatClicked = value;
      OnPropertyChanged(nameof(BusyTagFormatClicked));
    }
  }

  private double _sliderDisplayBrightness;

  public double SliderDisplayBrightness
  {
    get => _sliderDisplayBrightness;
    set
    {
      // Sliders can raise many values while dragging; equal values are skipped so that nothing is
      // sent to the device for them.
      if (value.Equals(_sliderDisplayBrightness)) return;
      _sliderDisplayBrightness = value;
      OnPropertyChanged(nameof(SliderDisplayBrightness));
      // Only runs when a device is present; the double is truncated to an int, e.g. 73.9 is sent
      // as 73, and the device call is not awaited.
      _busyTagAdapter.Device.IfSome(device => device.SetDisplayBrightnessAsync((int)value).Forget());
    }
  }

  private void UserControl_Loaded(object sender, RoutedEventArgs e)
  {
    if (DesignerProperties.GetIsInDesignMode(this)) return;
    // Assigning IsChecked below fires the Checked/Unchecked handlers, which write back into
    // LuxSettings; the flag is set around those writes and cleared in finally, so it is reset even
    // if a setter throws.
    LuxSettings.SavingDisabled = true;

    try
    {
      cbStartWithWindows.IsChecked = LuxSettings.StartWithWindows;
      cbStartMinimized.IsChecked = LuxSettings.StartMinimized;

      txtWebhookCallerId.Text = LuxSettings.OutgoingWebhookCallerId;
      txtWebhookUrl.Text = LuxSettings.OutgoingWebhookUrl;
      txtIncomingWebhookPort.Text = LuxSettings.IncomingWebhookPort;
      txtIncomingWebhookToken.Text = LuxSettings.IncomingWebhookToken;
      cbIncomingWebhookEnabled.IsChecked = LuxSettings.IncomingWebhookEnabled;
    }
    finally
    {
      LuxSettings.SavingDisabled = false;
    }

    // Runs only after the controls are filled, so the handlers triggered above find
    // _analyticsReady still false on the first load.
    OnAnalyticsInitialized(Task.CompletedTask);
  }

  /// <summary>
  /// Gates every analytics helper in this class; it is only ever set to true, so later Loaded
  /// events do not suppress events.
  /// </summary>
  private bool _analyticsReady;

  /*
  * Start with windows handling
  */
  private void cbStartWithWindows_Checked(object sender, RoutedEventArgs e)
  {
    LuxSettings.StartWithWindows = true;
    StartWithWindowsChanged();
  }

  private void cbStartWithWindows_Unchecked(object sender, RoutedEventArgs e)
  {
    LuxSettings.StartWithWindows = false;
    StartWithWindowsChanged();
  }

  private void StartWithWindowsChanged()
  {
    if (!_analyticsReady) return;
    AnalyticsClient.Instance.FireAndForgetSendEvent("/settings", "start-with-windows-changed");
  }

  /*
 * Incoming webhook handling
 */
  private void cbIncomingWebhookEnabled_Checked(object sender, RoutedEventArgs e)
  {
    LuxSettings.IncomingWebhookEnabled = true;
    IncomingWebhookChanged();
    // The listener is started here as well as in the constructor, so ticking the box takes effect
    // at once.
    _incomingWebhooks.Start();
  }

  private void cbIncomingWebhookEnabled_Unchecked(object sender, RoutedEventArgs e)
  {
    LuxSettings.IncomingWebhookEnabled = false;
    IncomingWebhookChanged();
    _incomingWebhooks.Stop();
  }

  /*
   * Start minimized handling
   */
  private void cbStartMinimized_Checked(object sender, RoutedEventArgs e)
  {
    LuxSettings.StartMinimized = true;
    StartMinimizedChanged();
  }

  private void cbStartMinimized_Unchecked(object sender, RoutedEventArgs e)
  {
    LuxSettings.StartMinimized = false;
    StartMinimizedChanged();
  }

  private void StartMinimizedChanged()
  {
    if (!_analyticsReady) return;
    AnalyticsClient.Instance.FireAndForgetSendEvent("/settings", "start-minimized-changed");
  }

  public LuxHotKeys HotKeys => LuxSettings.HotKeysList;

  /*
   * Hot keys handling
   */
  private void HotkeyCheckboxChanged(object sender, RoutedEventArgs routedEventArgs)
  {
    HotkeysChanged();
  }

  private void HotKeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
  {
    // Marks every key as handled, so the text box never inserts typed characters and its text
    // changes only through the assignments below.
    e.Handled = true;

    // Get modifiers and key data; when Alt is pressed, SystemKey is used instead
    Key key = e.Key == Key.System ? e.SystemKey : e.Key;

    // Ignore modifier keys
    if (key is Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl or
        Key.LeftAlt or Key.RightAlt or Key.LWin or Key.RWin)
      return;

    // Without modifiers only Delete is handled, it clears the shortcut
    if (Keyboard.Modifiers == ModifierKeys.None)
    {
      // Delete with no modifier clears the shortcut; any other key pressed without a modifier is
      // ignored and leaves the text as it is.
      if (key == Key.Delete)
      {
        ((TextBox)sender).Text = LuxHotKey.HOTKEY_TEXT_NONE;
        HotkeysChanged();
      }

      return;
    }

    // Build the shortcut key name
    string shortcutText;
    try
    {
      // The KeyGesture constructor throws for key and modifier combinations WPF does not accept as
      // gestures, and the catch below maps any such failure to the none text.
      KeyGesture shortcut = new KeyGesture(key, Keyboard.Modifiers);
      // Invariant conversion gives a culture-independent name, e.g. Ctrl+Shift plus L becomes
      // "Ctrl+Shift+L".
      shortcutText = new KeyGestureConverter().ConvertToInvariantString(shortcut);
    }
    catch
    {
      // User can use keys that have no shortcut name
      // Example: VolumeUp / VolumeDown / VolumeMute
      shortcutText = LuxHotKey.HOTKEY_TEXT_NONE;
    }

    // Update the text box
    ((TextBox)sender).Text = shortcutText;

    // Save and update hotkeys
    HotkeysChanged();
  }

  private void Button_MouseUp(object sender, MouseButtonEventArgs e)
  {
    HotkeysChanged();
  }

  private void TextBox_GotFocus(object sender, RoutedEventArgs e)
  {
    // Only text boxes whose DataContext is a LuxHotKey are affected.
    if ((sender as TextBox).DataContext is not LuxHotKey hotKey) return;
    // A shortcut that is empty swaps the none text for the prompt text while the box has focus,
    // inviting a key press.
    if (hotKey.ShortcutText == LuxHotKey.HOTKEY_TEXT_NONE)
      (sender as TextBox).Text = LuxHotKey.HOTKEY_TEXT_TYPE;
  }

  /// <summary>
  /// Sends analytics only; the key text itself reaches LuxHotKey through the text box and its
  /// binding.
  /// </summary>
  private void HotkeysChanged()
  {
    if (!_analyticsReady) return;
    AnalyticsClient.Instance.FireAndForgetSendEvent("/settings", "hotkeys-changed");
  }

  /*
   * Outgoing webhook handling
   */
  public static readonly RoutedUICommand ActUpdateWebhook = new();

  /// <summary>
  /// The task argument is not read; the flag is the only effect.
  /// </summary>
  private void OnAnalyticsInitialized(Task t)
  {
    _analyticsReady = true;
  }

  private void ActUpdateWebhook_CanExecute(object sender, CanExecuteRoutedEventArgs e)
  {
    // The command is always enabled; the outgoing webhook fields have no validation step.
    e.CanExecute = true;
  }

  private void ActUpdateWebhook_Executed(object sender, ExecutedRoutedEventArgs e)
  {
    // Saves both fields at once, unlike the LostFocus and Enter handlers below, which each save
    // only their own field.
    LuxSettings.OutgoingWebhookCallerId = txtWebhookCallerId.Text;
    LuxSettings.OutgoingWebhookUrl = txtWebhookUrl.Text;
    OutgoingWebhookChanged();
  }

  private void TxtWebhookCallerId_LostFocus(object sender, RoutedEventArgs e)
  {
    LuxSettings.OutgoingWebhookCallerId = txtWebhookCallerId.Text;
    OutgoingWebhookChanged();
  }

  private void TxtWebhookUrl_LostFocus(object sender, RoutedEventArgs e)
  {
    LuxSettings.OutgoingWebhookUrl = txtWebhookUrl.Text;
    OutgoingWebhookChanged();
  }

  private void TxtWebhookUrl_KeyDown(object sender, KeyEventArgs e)
  {
    // Only Enter commits; other keys leave the setting unchanged until focus leaves the box.
    if (e.Key != Key.Enter) return;
    LuxSettings.OutgoingWebhookUrl = txtWebhookUrl.Text;
    OutgoingWebhookChanged();
  }

  private void TxtWebhookCallerId_KeyDown(object sender, KeyEventArgs e)
  {
    if (e.Key != Key.Enter) return;
    LuxSettings.OutgoingWebhookCallerId = txtWebhookCallerId.Text;
    OutgoingWebhookChanged();
  }

  private void OutgoingWebhookChanged()
  {
    if (!_analyticsReady) return;
    AnalyticsClient.Instance.FireAndForgetSendEvent("/settings", "outgoing-webhook-changed");
  }

  private void TxtIncomingWebhookPort_LostFocus(object sender, RoutedEventArgs e)
  {
    LuxSettings.IncomingWebhookPort = txtIncomingWebhookPort.Text;
    IncomingWebhookChanged();
    // Stopped and started again so the listener picks up the port that was just stored; this
    // happens whether or not the webhook is enabled.
    _incomingWebhooks.Stop();
    _incomingWebhooks.Start();
  }

  private void TxtIncomingWebhookToken_LostFocus(object sender, RoutedEventArgs e)
  {
    LuxSettings.IncomingWebhookToken = txtIncomingWebhookToken.Text;
    // Only the stored token changes here; the listener is not restarted.
    IncomingWebhookChanged();
  }

  private void TxtIncomingWebhookPort_KeyDown(object sender, KeyEventArgs e)
  {
    if (e.Key != Key.Enter) return;
    LuxSettings.IncomingWebhookPort = txtIncomingWebhookPort.Text;
    IncomingWebhookChanged();
    _incomingWebhooks.Stop();
    _incomingWebhooks.Start();
  }

  private void TxtIncomingWebhookToken_KeyDown(object sender, KeyEventArgs e)
  {
    if (e.Key != Key.Enter) return;
    LuxSettings.IncomingWebhookToken = txtIncomingWebhookToken.Text;
    IncomingWebhookChanged();
  }

  private void IncomingWebhookChanged()
  {
    if (!_analyticsReady) return;
    AnalyticsClient.Instance.FireAndForgetSendEvent("/settings", "incoming-local-webhook-changed");
  }

  private void OnDevicesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
  {
    // True when any of the three Bluetooth collections has an entry, so a device that is only
    // remembered still shows the section.
    HasBluetoothDevices = BluetoothManager.ConnectedDevices.Any() ||
                          BluetoothManager.PendingDevices.Any() ||
                          BluetoothManager.KnownDevices.Any();
    OnPropertyChanged(nameof(HasBluetoothDevices));
    UpdateKnownDevicePairs();
  }

  private void UpdateKnownDevicePairs()
  {
    // Keeps the known devices that are neither pending nor connected, matched by Bluetooth Id;
    // e.g. known {A,B,C} with A connected and B pending gives {C}.
    KnownDevicePairs = BluetoothManager.KnownDevices.Where(p =>
        BluetoothManager.PendingDevices.All(d => p.Id != d.BluetoothDevice.Id) &&
        BluetoothManager.ConnectedDevices.All(d => p.Id != d.BluetoothDevice.Id))
      .ToList();
    OnPropertyChanged(nameof(KnownDevicePairs));
  }

  private void AddClick(object sender, RoutedEventArgs e)
  {
    BluetoothManager.SelectDevice();
  }

  private void DisconnectClick(object sender, RoutedEventArgs e)
  {
    var button = (Button)sender;
    // The button's Tag carries the connected device; any other Tag value makes the click do
    // nothing.
    var device = button.Tag as BluetoothLuxaforDevice;
    if (device == null) return;

    var knownDevice =
      BluetoothManager.KnownDevices.FirstOrDefault(d => d.Id == device.BluetoothDevice.Id);

    // The device is forgotten before it is disconnected, so it is not listed as known once the
    // connection ends.
    if (knownDevice != null)
      RemoveKnownDevice(knownDevice);

    // The GATT disconnect runs on the thread pool so it does not block the UI thread; its result
    // is not observed.
    Task.Run(() => device.BluetoothDevice.Gatt.Disconnect());
  }


  private void RemoveClick(object sender, RoutedEventArgs e)
  {
    var button = (Button)sender;
    if (button.Tag is not KnownDevicePair knownDevice) return;
    RemoveKnownDevice(knownDevice);
  }

  private void RemoveKnownDevice(KnownDevicePair knownDevice)
  {
    // Removed from both the live manager list and the config model, then the view list is rebuilt
    // before the config is written.
    BluetoothManager.KnownDevices.Remove(knownDevice);
    _configManager.ConfigModel.Bluetooth.KnownDevices.Remove(knownDevice);
    UpdateKnownDevicePairs();
    _configManager.SaveConfig();
  }

  /// <summary>
  /// Generates SendingBusyTagImage; each change re-queries both send commands, which
  /// CanExecuteSendBusytagImage disables while this is true.
  /// </summary>
  [ObservableProperty]
  [NotifyCanExecuteChangedFor(nameof(SendDefaultBusytagImageCommand))]
  [NotifyCanExecuteChangedFor(nameof(SendCustomBusytagImageCommand))]
  private bool _sendingBusyTagImage;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(SelectedBusytagImage))]
  private BusyTagItem _selectedBusytagItem;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(HasBusyTagError))]
  private string _busyTagError;

  [ObservableProperty]
  private bool _busyTagSuccess;

  /*
   * Display Busytag Tab
   */
  private void OnBusyTagChanged()
  {
    // When the device is not initialized, the format and disconnect guards are cleared, so a
    // device that connects later starts with both buttons usable.
    if (_busyTagAdapter.DeviceInitialized)
    {
      CurrentPort = _busyTagAdapter.CurrentPort;
      FirmwareVersion = _busyTagAdapter.FirmwareVersion;
      HasBusyTag = true;
    }
    else
    {
      HasBusyTag = false;
      BusyTagFormatClicked = false;
      _busyTagFormatting = false;
      _busyTagDisconnecting = false;
    }
  }

  [ObservableProperty]
  private bool _hasBusyTag;

  [ObservableProperty]
  private string _currentPort;

  [ObservableProperty]
  private string _firmwareVersion;

  private bool _busyTagDisconnecting;

  private async void DisconnectBusytagClick(object sender, RoutedEventArgs e)
  {
    // The guard blocks repeated clicks until OnBusyTagChanged sees the device go away and clears
    // it.
    if (_busyTagDisconnecting) return;
    _busyTagDisconnecting = true;
    // The device is set to black and then given 500 ms before the disconnect.
    await LuxControl.Instance.SetBusyTagColorTask(Color.FromRgb(0, 0, 0));
    await Task.Delay(500);
    _busyTagAdapter.Disconnect();
  }

  private bool _busyTagFormatting;

  private void FormatBusytagClick(object sender, RoutedEventArgs e)
  {
    // Ignored when no device is initialized or while a format is running; _busyTagFormatting is
    // cleared only by a device change or a visibility change.
    if (!_busyTagAdapter.DeviceInitialized || _busyTagFormatting) return;

    // Two-click confirmation: the first click only sets BusyTagFormatClicked, and the second one
    // starts the format.
    if (!BusyTagFormatClicked)
    {
      BusyTagFormatClicked = true;
      return;
    }

    BusyTagFormatClicked = false;
    _busyTagFormatting = true;
    // Formatting runs on the thread pool and is not awaited, so the UI stays responsive.
    _ = Task.Run(_busyTagAdapter.FormatDevice);
  }

  private void PageSettings_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    // Showing or hiding the page drops any pending format confirmation.
    BusyTagFormatClicked = false;
    _busyTagFormatting = false;
  }

  private async Task InitSignalAdapterAsync()
  {
    _signalAdapter = await SignalAdapter.InstanceAsync;
    _signalAdapter.DeviceChanged += RefreshDevices;
    RefreshDevices();
  }

  private void RefreshDevices()
  {
    // Copies the adapter's devices into a new list so the bound list is a fresh snapshot.
    SignalDevices = new List<SignalDevice>(_signalAdapter.Devices);
    OnPropertyChanged(nameof(SignalDevices));
    OnPropertyChanged(nameof(HasSignalDevices));
  }

  private async void RemoveSignalDeviceClick(object sender, RoutedEventArgs e)
  {
    try
    {
      var button = sender as ImprovedFlatButton;
      if (button?.Tag is not SignalDevice device) return;
      // Not awaited; the ?. skips removal when the adapter is not ready yet.
      _signalAdapter?.RemoveDevice(device.Id).Forget();
    }
    catch (Exception err)
    {
      Log.Error(err, "Failed to remove signal device");
    }
  }

  private void ImportSignalCodeClick(object sender, RoutedEventArgs e)
  {
    var code = TxtSignalShareCode.Text;
    // The box is cleared before the check, so whitespace-only input is discarded, while any other
    // text is passed on untrimmed.
    TxtSignalShareCode.Clear();
    if (string.IsNullOrEmpty(code.Trim())) return;
    _signalAdapter?.ImportShareCode(code)?.Forget();
  }

  /// <summary>
  /// Shared by both send commands, so only one image transfer can be started at a time from this
  /// page.
  /// </summary>
  private bool CanExecuteSendBusytagImage() => !SendingBusyTagImage;

  [RelayCommand(CanExecute = nameof(CanExecuteSendBusytagImage))]
  private async Task SendDefaultBusytagImage()
  {
    // Status flags are reset before the send so that a result from an earlier attempt is not
    // shown.
    BusyTagSuccess = false;
    BusyTagError = "";
    SendingBusyTagImage = true;

    try
    {
      // With no device present the fallback yields false, and the error message below is shown.
      var success = await BusyTagAdapter.Instance.Device.MatchAsync(
        device => DeviceStateManager.SendDefaultFile(device, SelectedBusytagItem.ImageName.Value + ".png", false, CancellationToken.None),
        () => Task.FromResult(false));

      Log.Debug("SendDefaultBusytagImage success: {Success}", success);

      if (success)
      {
        BusyTagSuccess = true;
      }
      else
      {
        BusyTagError = $"Failed to send default file to device.";
      }
    }
    finally
    {
      // Cleared in finally so the commands re-enable even if the send throws.
      SendingBusyTagImage = false;
    }
  }

  [RelayCommand(CanExecute = nameof(CanExecuteSendBusytagImage))]
  private async Task SendCustomBusytagImage()
  {
    BusyTagSuccess = false;
    BusyTagError = "";
    SendingBusyTagImage = true;
    // 1048576 is 1024 × 1024 bytes.
    const int maxSize = 1048576; // 1 MB

    try
    {
      var dialog = new OpenFileDialog
      {
        Title = "Select an image for BusyTag (240x280px)",
        Filter = "PNG and GIF files (*.png;*.gif)" +
                 "|*.png;*.gif" +
                 "|PNG files (*.png)|*.png" +
                 "|GIF files (*.gif)|*.gif" +
                 "|All files (*.*)|*.*",
        Multiselect = false
      };

      if (dialog.ShowDialog() == false)
      {
        Log.Debug("SendCustomBusytagImage dialog returned false");
        BusyTagError = "File selection dialog closed";
        return;
      }

      Log.Debug("SendCustomBusytagImage dialog returned true, file: {File}", dialog.FileName);
      // The stream is disposed when the method exits, including on each early return below.
      await using var stream = dialog.OpenFile();

      var dimensions = ImageDetector.GetDimensions(stream);
      Log.Debug("Dimensions: {Dimensions}", dimensions);
      // Only exactly 240×280 passes; e.g. 480×560 is rejected even though it has the same aspect
      // ratio.
      if (dimensions is not { Width: 240, Height: 280 })
      {
        Log.Debug("Dimensions dimensions must be 240x280px");
        BusyTagError = $"File dimensions must be 240x280px. Provided dimensions: {dimensions.Width}x{dimensions.Height}px";
        return;
      }

      // The size check read the header; the copy starts from the beginning again.
      stream.Position = 0;
      // The file's extension is passed along with the selected item's image name; a null Bytes
      // count signals that the copy failed.
      var copyResult = BusyTagImages.CopyImageFromStream(stream, SelectedBusytagItem.ImageName,
        System.IO.Path.GetExtension(dialog.FileName));
      if (copyResult.Bytes == null)
      {
        Log.Debug("CopyImageFromStream returned null");
        BusyTagError = "Failed to copy file to a temporary location at " + copyResult.FilePath;
        return;
      }

      // The limit is checked against the copied byte count, e.g. 1048577 bytes is rejected while
      // exactly 1048576 passes.
      if (copyResult.Bytes > maxSize)
      {
        Log.Debug("CopyImageFromStream returned {Bytes} bytes", copyResult.Bytes);
        BusyTagError = $"File too large, maximum accepted size is 1MB";
        return;
      }

      // The device receives the copied file's path, not the file the user picked.
      var deviceSuccess =
        await BusyTagAdapter.Instance.Device.MatchAsync(
          device => DeviceStateManager.SendFile(device, copyResult.FilePath, CancellationToken.None), () => Task.FromResult(false));

      if (deviceSuccess)
      {
        BusyTagSuccess = true;
      }
      else
      {
        Log.Debug("SendCustomBusytagImage failed to send image");
        BusyTagError = $"Failed to send file to device.";
      }
    }
    finally
    {
      SendingBusyTagImage = false;
    }
  }
}

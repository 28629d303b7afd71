/*
 * Mirrors plugin settings and reminders for the settings screen. When a colour or flag property
 * changes, its value is written into the shared config model, a config save is requested and
 * ConfigChangedMessage is broadcast. Reminders are held twice: as view models in Reminders and as
 * entries in the shared cache keyed by id. The add and remove commands update both, save the cache
 * and broadcast RemindersUpdatedMessage. On login the properties are reloaded from config and the
 * reminders rebuilt; on logout only the reminder list is emptied.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Graphics;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Models;
using PluginGoogleCalendar.Utils;
using Color = Microsoft.Maui.Graphics.Color;

namespace PluginGoogleCalendar.ViewModel;

public partial class SettingsViewModel : ObservableRecipient, IRecipient<AuthorizationStateChangedMessage>
{
    private readonly CombinedCache _combinedCache = CombinedCache.Instance;
    private readonly PluginConfig _config = PluginConfig.Instance;

    public SettingsViewModel()
    {
        // The backing fields are assigned directly, so the change handlers, which save and
        // broadcast, do not run during construction.
        _useEventColors = _config.ConfigModel.UseEventColors;
        _useColorOnlyInEvent = _config.ConfigModel.UseColorOnlyInEvent;

        // Colours are stored in config as hex strings; they are parsed here and written back
        // through ToRgbaHex in the change handlers.
        _busyColor = Color.FromArgb(_config.ConfigModel.BusyEventColor);
        _freeColor = Color.FromArgb(_config.ConfigModel.FreeEventColor);
        _outsideColor = Color.FromArgb(_config.ConfigModel.OutsideOfEventColor);

        IsActive = true;
    }

    public ObservableCollection<ReminderViewModel> Reminders { get; } = [];

    [ObservableProperty] private bool _useEventColors;
    [ObservableProperty] private bool _useColorOnlyInEvent;

    [ObservableProperty] private Color _busyColor;
    [ObservableProperty] private Color _freeColor;
    [ObservableProperty] private Color _outsideColor;

    private void InitializeReminders()
    {
        Reminders.Clear();
        // Reminders are sorted by Value when loaded; reminders added later are appended at the end
        // rather than inserted in order.
        foreach (var reminder in _combinedCache.Reminders.Values.OrderBy(r => r.Value))
        {
            Reminders.Add(new ReminderViewModel(reminder));
        }
    }

    private void ChangedConfig()
    {
        _config.RequestSave();
        Messenger.Send(new ConfigChangedMessage());
    }

    [RelayCommand]
    private void AddReminder()
    {
        Reminder reminder = new();
        ReminderViewModel viewModel = new(reminder);
        Reminders.Add(viewModel);
        // The cache entry is keyed by the new reminder's Id, and RemoveReminder uses that same Id
        // to delete it.
        _combinedCache.Reminders.Add(reminder.Id, reminder);

        _combinedCache.RequestSave();

        Messenger.Send(new RemindersUpdatedMessage());
    }

    [RelayCommand]
    private void RemoveReminder(ReminderViewModel reminder)
    {
        Reminders.Remove(reminder);
        _combinedCache.Reminders.Remove(reminder.Id);

        _combinedCache.RequestSave();

        Messenger.Send(new RemindersUpdatedMessage());
    }

    public void Receive(AuthorizationStateChangedMessage message)
    {
        Application.Current.Dispatcher.Invoke(
            () =>
            {
                if (message.LoggedIn)
                {
                    // These are assigned through the properties, so any value that differs runs
                    // its change handler, which writes it back to config and requests a save.
                    UseEventColors = _config.ConfigModel.UseEventColors;
                    UseColorOnlyInEvent = _config.ConfigModel.UseColorOnlyInEvent;
                    BusyColor = Color.FromArgb(_config.ConfigModel.BusyEventColor);
                    FreeColor = Color.FromArgb(_config.ConfigModel.FreeEventColor);
                    OutsideColor = Color.FromArgb(_config.ConfigModel.OutsideOfEventColor);
                    InitializeReminders();
                    return;
                }

                // On logout the colour and flag properties keep their last values; only the
                // reminders are dropped.
                Reminders.Clear();
            }
        );
    }

    partial void OnUseEventColorsChanged(bool value)
    {
        _config.ConfigModel.UseEventColors = value;

        ChangedConfig();
    }

    partial void OnUseColorOnlyInEventChanged(bool value)
    {
        _config.ConfigModel.UseColorOnlyInEvent = value;

        ChangedConfig();
    }


    partial void OnBusyColorChanged(Color value)
    {
        // ToRgbaHex(false) leaves out alpha, so opaque red is stored as #FF0000 and any
        // transparency is lost when saved.
        _config.ConfigModel.BusyEventColor = value.ToRgbaHex(false);

        ChangedConfig();
    }

    partial void OnFreeColorChanged(Color value)
    {
        _config.ConfigModel.FreeEventColor = value.ToRgbaHex(false);

        ChangedConfig();
    }

    partial void OnOutsideColorChanged(Color value)
    {
        _config.ConfigModel.OutsideOfEventColor = value.ToRgbaHex(false);

        ChangedConfig();
    }
}

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaveBex;

/// <summary>
/// An entry owns at most one registered HotKey; every path that changes the shortcut unregisters
/// the old one first so the same gesture is not registered twice.
/// </summary>
public class LuxHotKey : INotifyPropertyChanged
{
    private HotKey? hotKey;
    private bool _enabled;
    private ICommand? _resetShortcutCommand;
    public const string HOTKEY_TEXT_NONE = "None";
    public const string HOTKEY_TEXT_TYPE = "Type Shortcut";

    public event PropertyChangedEventHandler? PropertyChanged;

    private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public ICommand ResetShortcutCommand
    {
        get
        {
            _resetShortcutCommand ??= new RelayCommand(param =>
            {
                ResetShortcut();
            });
            return _resetShortcutCommand;
        }
    }

    private void ResetShortcut()
    {
        UnregisterHotkeyAction();
        Shortcut = null;
        NotifyPropertyChanged(nameof(ShortcutText));
    }

    /// <summary>
    /// Registers the HotKey Action from current settings
    /// </summary>
    private void RegisterHotkeyAction()
    {
        // Registration needs all three: a handler, the enabled flag and a gesture; otherwise
        // nothing is registered. A HotKey registered before is unregistered first.
        UnregisterHotkeyAction();
        if (Action != null && Enabled && Shortcut != null)
        {
            hotKey = new HotKey(Shortcut, Action, true);
        }
    }

    /// <summary>
    /// Unregisters the currently registered HotKey Action
    /// </summary>
    private void UnregisterHotkeyAction()
    {
        if (hotKey != null)
        {
            hotKey.Unregister();
            hotKey = null;
        }
    }

    public string? HotKeyAction
    {
        get; set;
    }

    public string? Title
    {
        get; set;
    }

    public bool Enabled
    {
        get => _enabled;
        set
        {
            // Setting Enabled to true again while already registered replaces the HotKey.
            _enabled = value;
            if (_enabled)
            {
                RegisterHotkeyAction();
            }
            else
            {
                UnregisterHotkeyAction();
            }
        }
    }

    public KeyGesture? Shortcut
    {
        get; set;
    }

    public Action<HotKey>? Action
    {
        get; set;
    }

    public string ShortcutText
    {
        get
        {
            if (Shortcut == null) return HOTKEY_TEXT_NONE;

            // An empty DisplayString falls back to the converter text, for example "Ctrl+Alt+R".
            if (Shortcut.DisplayString != "")
                return Shortcut.DisplayString;
            else
                return new KeyGestureConverter().ConvertToInvariantString(Shortcut)!;
        }
        set
        {
            UnregisterHotkeyAction();
            // The placeholder texts and an empty string all clear the shortcut and leave nothing
            // registered.
            if (value == HOTKEY_TEXT_TYPE || value == HOTKEY_TEXT_NONE || value == "")
            {
                Shortcut = null;
            }
            else
            {
                // A string the converter cannot turn into a KeyGesture, such as a letter without
                // modifiers, leaves Shortcut null, so RegisterHotkeyAction does nothing.
                KeyGesture? keyGesture = null;
                try
                {
                    keyGesture = new KeyGestureConverter().ConvertFromInvariantString(value) as KeyGesture;
                }
                catch (Exception)
                {
                }
                Shortcut = keyGesture;
                RegisterHotkeyAction();
            }
        }
    }
}

/*
 * Holds the month being browsed, always as its first day, and exposes commands that step it back
 * or forward by one month or reset it to the current month. Each step probes one further month
 * with AddMonths; if that throws, a min or max flag is set and the matching command is disabled.
 * Changing Date re-raises Year, Month and IsCurrentMonth and is broadcast to other recipients
 * through the messenger.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PluginGoogleCalendar.Utils;

namespace PluginGoogleCalendar.ViewModel;

public partial class CalendarControlsViewModel : ObservableRecipient
{
    public string Year => Date.ToString("yyyy");
    public string Month => Date.ToString("MMMM");

    /// <summary>
    /// Changing Date also re-queries whether ResetMonthCommand can run.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Year))]
    [NotifyPropertyChangedFor(nameof(Month))]
    [NotifyPropertyChangedFor(nameof(IsCurrentMonth))]
    [NotifyCanExecuteChangedFor(nameof(ResetMonthCommand))]
    [NotifyPropertyChangedRecipients]
    private DateTime _date = DateTime.Today.FirstDayOfMonth();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(GoToPreviousMonthCommand))]
    private bool _isMinMonth;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(GoToNextMonthCommand))]
    private bool _isMaxMonth;

    public bool IsCurrentMonth => Date.EqualsWithinMonth(DateTime.Today);

    public CalendarControlsViewModel()
    {
        // Activated at construction because the Date broadcast is sent only while the recipient is
        // active.
        IsActive = true;
    }

    [RelayCommand(CanExecute = nameof(CanExecuteGoToPreviousMonth))]
    private void GoToPreviousMonth()
    {
        Date = Date.AddMonths(-1);
        // After a step back, a later month exists again, so the max flag is cleared.
        IsMaxMonth = false;

        try
        {
            // The probe's result is discarded and only the exception matters: on February of year
            // 1, Date becomes January of year 1, this probe throws, and IsMinMonth turns true.
            Date.AddMonths(-1);
            IsMinMonth = false;
        }
        catch (ArgumentOutOfRangeException)
        {
            IsMinMonth = true;
        }
    }

    private bool CanExecuteGoToPreviousMonth() => !IsMinMonth;

    [RelayCommand(CanExecute = nameof(CanExecuteGoToNextMonth))]
    private void GoToNextMonth()
    {
        Date = Date.AddMonths(1);
        IsMinMonth = false;

        try
        {
            // Mirrors the backward probe: on November of year 9999, Date becomes December and this
            // call throws.
            Date.AddMonths(1);
            IsMaxMonth = false;
        }
        catch (ArgumentOutOfRangeException)
        {
            IsMaxMonth = true;
        }
    }

    private bool CanExecuteGoToNextMonth() => !IsMaxMonth;

    [RelayCommand(CanExecute = nameof(CanExecuteResetMonth))]
    private void ResetMonth()
    {
        Date = DateTime.Today.FirstDayOfMonth();
        // Both flags are cleared so neither navigation command stays disabled after a reset.
        IsMinMonth = false;
        IsMaxMonth = false;
    }

    /// <summary>
    /// Re-evaluated whenever Date changes, so the reset command is enabled only when another month
    /// is shown.
    /// </summary>
    private bool CanExecuteResetMonth() => !IsCurrentMonth;
}

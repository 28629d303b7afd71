/*
 * Click handler that runs the view model's popup command with the button as its parameter and
 * marks the click handled after it runs.
 */
using System.Windows;
using System.Windows.Controls;
using PluginGoogleCalendar.ViewModel;

namespace PluginGoogleCalendar.UI;

public partial class UserButton
{
    public UserButton() => InitializeComponent();

    private void OnClick(object? sender, RoutedEventArgs e)
    {
        // The click is left unhandled when there is no UserButtonViewModel or when the command
        // refuses to run.
        if (DataContext is not UserButtonViewModel vm) return;
        if (!vm.OpenPopupCommand.CanExecute(this)) return;
        
        vm.OpenPopupCommand.Execute(this);
        e.Handled = true;
    }
}

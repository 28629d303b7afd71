/*
 * Code-behind for the reminder view that keeps a text input to digits only.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PluginGoogleCalendar.UI;

public partial class Reminder
{
    public Reminder() => InitializeComponent();

    private void DigitValidation(object sender, TextCompositionEventArgs e)
    {
        // Marks typed text as handled, which blocks it, when any character in it is not a digit.
        e.Handled = e.Text.Any(c => !char.IsDigit(c));
    }
    
    private void PasteDigitValidation(object sender, DataObjectPastingEventArgs e)
    {
        // Pastes with no string format are cancelled outright, and string pastes are cancelled
        // when any character is not a digit, so "15" passes and "1 5" does not.
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            var clipboardContent = (string)e.DataObject.GetData(typeof(string))!;
            if (clipboardContent.Any(c => !char.IsDigit(c))) e.CancelCommand();
        }
        else e.CancelCommand();
    }
    
    private void RejectSpaces(object sender, KeyEventArgs e)
    {
        // Space is blocked at the key level instead of by the text check.
        if (e.Key == Key.Space) e.Handled = true;
    }
}

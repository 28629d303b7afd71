/*
 * A TextBox for a time in HH:MM form, edited one digit at a time. A typed digit overwrites the
 * highlighted digit, the hour and minute digits are clamped to their largest valid value, and the
 * highlight moves right, wrapping from the last minute digit to the first hour digit. Every key is
 * consumed in OnPreviewKeyDown, so only Left, Right, Escape and digits do anything, and cut, copy,
 * paste and the context menu are turned off. _selectedDigit holds 0 to 3 for the four digits, or
 * -1 without focus.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QuaveBex
{
    public class TimeTextBox : TextBox, INotifyPropertyChanged
    {
        static TimeTextBox()
        {
            NumericKeys = new Dictionary<Key, int>
                {
                    { Key.D0, 0 },
                    { Key.D1, 1 },
                    { Key.D2, 2 },
                    { Key.D3, 3 },
                    { Key.D4, 4 },
                    { Key.D5, 5 },
                    { Key.D6, 6 },
                    { Key.D7, 7 },
                    { Key.D8, 8 },
                    { Key.D9, 9 },

                    { Key.NumPad0, 0 },
                    { Key.NumPad1, 1 },
                    { Key.NumPad2, 2 },
                    { Key.NumPad3, 3 },
                    { Key.NumPad4, 4 },
                    { Key.NumPad5, 5 },
                    { Key.NumPad6, 6 },
                    { Key.NumPad7, 7 },
                    { Key.NumPad8, 8 },
                    { Key.NumPad9, 9 }
                };
        }

        /// <summary>
        /// Handling the preview event at the box refuses the clipboard commands before the bubbling
        /// CanExecute reaches TextBox's own command bindings.
        /// </summary>
        public TimeTextBox()
        {
            // Prevent cut/copy/paste from processing
            AddHandler(CommandManager.PreviewCanExecuteEvent,
                new CanExecuteRoutedEventHandler(CanExecuteRoutedEventHandler));

            // Disable context menu
            ContextMenu = null;

            // Make the caret transparent
            CaretBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void CanExecuteRoutedEventHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Paste)
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        #region Key Handling
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Marked handled up front, so keys the switch ignores, such as Backspace or letters,
            // never reach the TextBox.
            e.Handled = true;

            switch (e.Key)
            {
                case Key.Left: DecreaseSelection(); break;
                case Key.Right: IncreaseSelection(); break;
                case Key.Escape: Keyboard.ClearFocus(); break;

                default:
                    {
                        // Only numeric keys from here onwards
                        if (!NumericKeys.ContainsKey(e.Key)) return;

                        // Determine numeric value of key
                        int digit = NumericKeys[e.Key];
                        // Edits work on a copy of Text, which must be at least five characters
                        // long with digits at positions 0, 1, 3 and 4.
                        _text = Text;

                        // Change design characters according to new digit
                        ReplaceDigit(_selectedDigit, digit);

                        // Validate hour/min
                        ValidateDigits();

                        // Move to next design character
                        IncreaseSelection();

                        // Update Text property with new value
                        Text = _text;
                        OnPropertyChanged("Text");

                        break;
                    }
            }
        }

        private void IncreaseSelection()
        {
            // Wraps 3 to 0, so typing four digits returns the highlight to the first hour digit.
            _selectedDigit = (_selectedDigit < 3) ? _selectedDigit + 1 : 0;
            UpdateSelection(_selectedDigit);
        }

        private void DecreaseSelection()
        {
            _selectedDigit = (_selectedDigit > 0) ? _selectedDigit - 1 : 3;
            UpdateSelection(_selectedDigit);
        }
        #endregion

        #region Selection
        /// <summary>
        /// Base is not called, and the highlight is forced back to the current digit after any
        /// selection change, such as a mouse click. Select raises this handler again, and the
        /// equality check in UpdateSelection ends that loop.
        /// </summary>
        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            e.Handled = true;
            UpdateSelection(_selectedDigit);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            _selectedDigit = 0;
            UpdateSelection(_selectedDigit);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // -1 maps to position 0 with length 0, leaving no digit highlighted.
            _selectedDigit = -1;
            UpdateSelection(_selectedDigit);
            // Raises LostFocus, which pushes a lost-focus binding of Text back to its source.
            base.OnLostFocus(e);
        }

        private void UpdateSelection(int selectedDigit)
        {
            int len = 1;
            int pos = GetCharacterIndex(selectedDigit);
            if (selectedDigit == -1)
            {
                len = 0;
            }
            // Dont do unnecessary selection updates
            if ((SelectionStart == pos) && (SelectionLength == len)) return;
            Select(pos, len);
        }
        #endregion

        #region Editing
        private void ReplaceDigit(int selectedDigit, int digit)
        {
            int pos = GetCharacterIndex(selectedDigit);
            char[] chars = _text.ToCharArray();
            // '0' is 0x30, and the digits 0 to 9 use only the low four bits, so the OR gives the
            // digit character; 7 gives 0x37, which is '7'.
            chars[pos] = (char)('0' | digit);
            _text = new string(chars);
        }

        /// <summary>
        /// Maps digits 0, 1, 2 and 3 to positions 0, 1, 3 and 4 of HH:MM, skipping the colon;
        /// negative values give 0.
        /// </summary>
        private int GetCharacterIndex(int selectedDigit)
        {
            if (selectedDigit < 0) return 0;
            if (selectedDigit >= 2)
                return selectedDigit + 1;
            return selectedDigit;
        }

        /// <summary>
        /// Hours go up to 23: the tens digit is at most 2, and the units digit is at most 3 only
        /// when the tens digit is currently 2.
        /// </summary>
        private int GetMaxDigit(int selectedDigit)
        {
            switch (selectedDigit)
            {
                // Hour
                case 0: return 2;

                // Hour
                case 1: return (_text[GetCharacterIndex(0)] == '2') ? 3 : 9;

                // Minute
                case 2: return 5;

                // Minute
                case 3: return 9;

                // Invalid
                default: return 0;
            }
        }

        // Validates hour or minute
        private void ValidateDigits()
        {
            // Check and correct each digit (Hour/Hour/Minute/Minute)
            for (int i = 0; i < 4; i++)
            {
                // Get digit as numeric value
                int digit = _text[GetCharacterIndex(i)] - '0';

                // Check if digit is valid for selectedDigit, if not then use max valid value
                int maxDigit = GetMaxDigit(i);
                // Digits are checked left to right, so the hour tens digit is settled before it
                // caps the units. Example: typing 2 over the first digit of 19:00 gives 29:00,
                // then the second digit is cut to 3, giving 23:00.
                if (digit > maxDigit)
                {
                    ReplaceDigit(i, maxDigit);
                }
            }
        }
        #endregion
        /// <summary>
        /// Top-row and numeric-keypad keys map to the same digit values; any other key is ignored.
        /// </summary>
        private static readonly IDictionary<Key, int> NumericKeys;
        private int _selectedDigit;
        /// <summary>
        /// Working copy of the text during one keystroke; it is reloaded from Text before each
        /// edit.
        /// </summary>
        private string _text = "00:00";

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Turns a bool into Visible or Collapsed for bindings, with an optional parameter that flips the
 * mapping.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace QuaveBex
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InvertableBooleanToVisibilityConverter : IValueConverter
    {
        enum Parameters
        {
            Normal, Inverted
        }

        public object Convert(object value, Type targetType,
               object parameter, CultureInfo culture)
        {
            var boolValue = (bool)value;
            var direction = Parameters.Normal;

            if (parameter != null)
            {
                // The parameter must be exactly the text Normal or Inverted, because Enum.Parse
                // here is case-sensitive and throws on any other string. A non-bool value already
                // fails the cast above.
                direction = (Parameters)Enum.Parse(typeof(Parameters), (string)parameter);
            }

            if (direction == Parameters.Inverted)
            {
                return !boolValue ? Visibility.Visible : Visibility.Collapsed;
            }

            return boolValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Converting back yields null, so only source-to-target use produces a value.
            return null;
        }
    }
}

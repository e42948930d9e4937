/*
 * Maps true to Visible and false to Collapsed; a non-bool or null value hides the element, the
 * opposite default to the inverting converter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TorroTia
{
    public class BoolToVisibilityConverterPassthrough : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is bool)) return Visibility.Collapsed;
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning DoNothing keeps the bound source unchanged.
            return Binding.DoNothing;
        }
    }
}

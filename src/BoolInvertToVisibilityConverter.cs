/*
 * Maps true to Collapsed and false to Visible; any non-bool value, including null, leaves the
 * element shown.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TorroTia
{
    public class BoolInvertToVisibilityConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is bool)) return Visibility.Visible;
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way, so two-way bindings never write back.
            return Binding.DoNothing;
        }
    }
}

/*
 * Picks a regular-style eye icon for a bool binding. True shows the slashed eye, while false, null
 * or non-bool values show the open eye.
 */
using MahApps.Metro.IconPacks;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorroTia
{
    public class PasswordEyeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            bool visible = value is bool b && b;
            return visible
                ? PackIconFontAwesomeKind.EyeSlashRegular
                : PackIconFontAwesomeKind.EyeRegular;
        }

        /// <summary>
        /// Returning DoNothing leaves the binding source unchanged instead of writing a value back.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }
}

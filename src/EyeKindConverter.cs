/*
 * Maps a bool to a solid FontAwesome eye icon for WPF bindings. True gives the slashed eye and
 * anything else the open eye, and changes flowing back are ignored.
 */
using MahApps.Metro.IconPacks;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorroTia
{
    public class EyeKindConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            // Null or non-bool input counts as false, so it yields the open eye instead of
            // failing.
            bool visible = value is bool b && b;
            return visible
                ? PackIconFontAwesomeKind.EyeSlashSolid
                : PackIconFontAwesomeKind.EyeSolid;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }
}

/*
 * Negates a bool in both directions of a WPF binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorroTia
{
    public class InvertBoolConverter : IValueConverter
    {
        /// <summary>
        /// Unboxing means a null or non-bool value throws here.
        /// </summary>
        public object Convert(object value, Type t, object p, CultureInfo c) => !(bool)value;
        public object ConvertBack(object value, Type t, object p, CultureInfo c) => !(bool)value;
    }
}

/*
 * A one-way binding converter; ConvertBack throws, so two-way bindings cannot use it.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalvaLio.CustomClasses
{
    /// <summary>
    /// False for null or an empty string, otherwise true.
    /// </summary>
    public class NullToFalseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only strings are checked for length, so an empty list or a 0 still gives true, since
            // for them only null counts as empty.
            return value is string text ? text.Length > 0 : value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

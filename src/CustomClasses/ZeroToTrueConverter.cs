using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalvaLio.CustomClasses
{
    /// <summary>
    /// True when the number (e.g. a list's Count) is zero.
    /// </summary>
    public class ZeroToTrueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt64(value ?? 0) == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

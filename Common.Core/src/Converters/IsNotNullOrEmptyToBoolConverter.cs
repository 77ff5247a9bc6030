using System;
using System.Globalization;
using Xamarin.Forms;

namespace Common.Core.Converters
{
    /// <summary>
    /// False for null and for an empty string, true for anything else.
    /// </summary>
    public class IsNotNullOrEmptyToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text ? text.Length > 0 : value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

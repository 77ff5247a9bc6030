using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Common.Core.Converters.MultiValue
{
    /// <summary>
    /// True when any of the values is true; values that are not bools count as false.
    /// </summary>
    public class MultiBoolOrConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values != null && values.Any(value => value is bool flag && flag);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Common.Core.Converters
{
    /// <summary>
    /// True for a collection with at least one item; false for null, an empty collection and
    /// anything that is not a collection.
    /// </summary>
    public class IsNotEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IEnumerable items && items.GetEnumerator().MoveNext();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

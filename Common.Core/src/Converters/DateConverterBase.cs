using System;
using System.Globalization;
using Xamarin.Forms;

namespace Common.Core.Converters
{
    /// <summary>
    /// One-way DateTime to text. A UTC value is shown in local time; anything that is not a
    /// DateTime (null included) gives an empty text. A null culture means the current culture.
    /// </summary>
    public abstract class DateConverterBase : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime dateTime))
            {
                return string.Empty;
            }
            if (dateTime.Kind == DateTimeKind.Utc)
            {
                dateTime = dateTime.ToLocalTime();
            }
            return Format(dateTime, culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        protected abstract string Format(DateTime dateTime, CultureInfo culture);
    }
}

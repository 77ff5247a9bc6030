using System;
using System.Globalization;

namespace Common.Core.Converters
{
    /// <summary>
    /// The time of day for a time stamp of today, otherwise the date and the time.
    /// </summary>
    public class DateToString : DateConverterBase
    {
        protected override string Format(DateTime dateTime, CultureInfo culture)
        {
            return dateTime.ToString(dateTime.Date == DateTime.Today ? "t" : "g", culture);
        }
    }
}

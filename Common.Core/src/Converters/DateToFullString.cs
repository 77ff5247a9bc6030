using System;
using System.Globalization;

namespace Common.Core.Converters
{
    /// <summary>
    /// Always the date and the time, in the culture's short patterns.
    /// </summary>
    public class DateToFullString : DateConverterBase
    {
        protected override string Format(DateTime dateTime, CultureInfo culture)
        {
            return dateTime.ToString("g", culture);
        }
    }
}

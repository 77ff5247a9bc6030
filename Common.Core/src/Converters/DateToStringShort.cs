using System;
using System.Globalization;

namespace Common.Core.Converters
{
    /// <summary>
    /// The shortest useful text for a time stamp: JustNowString within a minute of now, the time
    /// of day for other times today, otherwise the date alone.
    /// </summary>
    public class DateToStringShort : DateConverterBase
    {
        protected virtual string JustNowString => "now";

        protected override string Format(DateTime dateTime, CultureInfo culture)
        {
            var now = DateTime.Now;
            if (Math.Abs((now - dateTime).TotalMinutes) < 1)
            {
                return JustNowString;
            }
            return dateTime.Date == now.Date
                ? dateTime.ToString("t", culture)
                : dateTime.ToString("d", culture);
        }
    }
}

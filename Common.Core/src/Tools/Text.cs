using System;
using System.Globalization;

namespace Common.Core.Tools
{
    /// <summary>
    /// Text helpers called as Text.X(...) or, with `using static Common.Core.Tools.Text`, as X(...).
    /// The extension form of CompareEx is in StringExtensions, because a `using static` directive
    /// does not make extension methods callable by their simple name.
    /// </summary>
    public static class Text
    {
        /// <summary>
        /// Date and time layouts for Convert.
        /// </summary>
        public enum DateTimeView
        {
            /// <summary>
            /// Day/month/year and hours:minutes, with slashes whatever the culture: 31/12/2024 18:05.
            /// </summary>
            DateTimeSlashed,

            /// <summary>
            /// The current culture's short date and full time, e.g. 31.12.2024 18:05:30.
            /// </summary>
            ShortFull
        }

        /// <summary>
        /// Case-insensitive ordinal equality. Null and the empty string count as the same value,
        /// so two missing values are equal and a missing value never equals a non-empty one.
        /// </summary>
        public static bool CompareEx(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public static string Convert(DateTime dateTime, DateTimeView view)
        {
            switch (view)
            {
                case DateTimeView.DateTimeSlashed:
                    return dateTime.ToString("dd'/'MM'/'yyyy HH:mm", CultureInfo.InvariantCulture);
                default:
                    return dateTime.ToString("G", CultureInfo.CurrentCulture);
            }
        }
    }
}

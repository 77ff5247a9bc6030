/*
 * Converts JSON date values into DateTime for both DateTime and DateTime? members. ReadJson sorts
 * the token by what the reader has already produced and passes text on to parse. parse tries the
 * "/Date(...)/" pattern before general ISO parsing. Failures throw JsonSerializationException with
 * the JSON path.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Common.Core.Converters
{
    /// <summary>
    /// Reads DateTime and DateTime? from ISO 8601 text and from the Microsoft "/Date(ms)/" and
    /// "/Date(ms+hhmm)/" forms, whether or not the reader has already parsed them; writes ISO 8601.
    /// A "/Date()/" value without an offset is UTC, one with an offset is converted to local time.
    /// </summary>
    public class JsonDateTimeConverter : JsonConverter
    {
        /// <summary>
        /// Group 1 is milliseconds from the Unix epoch, possibly negative. Group 2 is an optional
        /// four-digit offset, so "/Date(1000+0100)/" yields "1000" and "+0100".
        /// </summary>
        private static readonly Regex _microsoftDate = new Regex(@"^/Date\((-?\d+)([+-]\d{4})?\)/$");

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.Value)
            {
                case null:
                    // Only DateTime? may read a JSON null.
                    if (objectType == typeof(DateTime))
                    {
                        throw new JsonSerializationException($"Null cannot be read as a DateTime ({reader.Path}).");
                    }
                    return null;
                case DateTime dateTime:
                    return dateTime;
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.LocalDateTime;
                case string text:
                    return parse(text, reader.Path);
                default:
                    throw new JsonSerializationException($"Unexpected {reader.TokenType} for a DateTime ({reader.Path}).");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((DateTime)value);
        }

        private static object parse(string text, string path)
        {
            var match = _microsoftDate.Match(text);
            if (match.Success)
            {
                var utc = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture)).UtcDateTime;
                // The offset digits are never applied. The instant comes from the milliseconds
                // alone, and the offset only switches the result from UTC to the device's local
                // time.
                return match.Groups[2].Success ? utc.ToLocalTime() : utc;
            }
            // RoundtripKind keeps a trailing Z as UTC and turns an explicit offset into local
            // time.
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dateTime))
            {
                return dateTime;
            }
            throw new JsonSerializationException($"'{text}' is not a date ({path}).");
        }
    }
}

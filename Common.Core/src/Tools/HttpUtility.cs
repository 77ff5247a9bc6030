using System;
using System.Collections.Generic;

namespace Common.Core.Tools
{
    public static class HttpUtility
    {
        /// <summary>
        /// Splits a URI query ("?a=1&amp;b=x%20y", the leading "?" optional) into decoded
        /// name/value pairs. Names are case-sensitive; a repeated name keeps its last value and a
        /// name without "=" gets an empty value.
        /// </summary>
        public static Dictionary<string, string> ParseQueryString(string query)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(query))
            {
                return result;
            }
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = pair.IndexOf('=');
                var name = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                result[decode(name)] = decode(value);
            }
            return result;
        }

        private static string decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}

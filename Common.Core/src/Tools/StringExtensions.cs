using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Common.Core.Tools
{
    public static class StringExtensions
    {
        private static readonly Regex _lineBreakTags = new Regex(@"<\s*(br|/p|/div|/li|/h\d)\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex _tags = new Regex(@"<[^>]*>");
        private static readonly Regex _whiteSpace = new Regex(@"\s+");
        private static readonly Regex _email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// Extension form of Text.CompareEx; a null receiver is allowed.
        /// </summary>
        public static bool CompareEx(this string a, string b)
        {
            return Text.CompareEx(a, b);
        }

        /// <summary>
        /// Plain text of an HTML fragment: line-ending tags become line breaks, other tags are
        /// dropped and entities are decoded. No HTML parsing, so it is meant for simple markup.
        /// </summary>
        public static string Html2PlainTextQuick(this string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }
            var text = _lineBreakTags.Replace(html, "\n");
            text = _tags.Replace(text, string.Empty);
            return WebUtility.HtmlDecode(text).Trim();
        }

        /// <summary>
        /// One-line plain text of an HTML fragment, for previews; null stays null.
        /// </summary>
        public static string ToText(this string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }
            return _whiteSpace.Replace(html.Html2PlainTextQuick(), " ");
        }

        /// <summary>
        /// The text without any of the given characters; null stays null.
        /// </summary>
        public static string RemoveSymbol(this string text, params char[] symbols)
        {
            if (text == null)
            {
                return null;
            }
            return new string(text.Where(c => !symbols.Contains(c)).ToArray());
        }

        /// <summary>
        /// True for one "@" with a dotted domain after it and no white space.
        /// </summary>
        public static bool IsValidEmail(this string text)
        {
            return text != null && _email.IsMatch(text);
        }

        /// <summary>
        /// Base64 of the text's UTF-8 bytes.
        /// </summary>
        public static string ToBase64(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}

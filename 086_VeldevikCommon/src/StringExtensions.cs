/*
 * String helpers shared by all parts.
 */
using System;
using System.Text;

namespace Veldevik.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// string.Format with the invariant culture.
        /// </summary>
        public static string FormatInvariant(this string format, params object[] args)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// The text as HTML: markup characters escaped, line breaks as &lt;br&gt;.
        /// </summary>
        public static string ToHtml(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\r':
                        if (i + 1 < text.Length && text[i + 1] == '\n')
                            i++;
                        sb.Append("<br>");
                        break;
                    case '\n': sb.Append("<br>"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces every occurrence of <paramref name="oldValue"/> found with the comparison; with
        /// <paramref name="wholeWord"/>, only occurrences not joined to letters, digits or '_' on
        /// either side.
        /// </summary>
        public static string Replace(this string text, string oldValue, string newValue, StringComparison comparisonType, bool wholeWord)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue))
                return text;
            var sb = new StringBuilder(text.Length);
            int position = 0;
            int index;
            while ((index = text.IndexOf(oldValue, position, comparisonType)) >= 0)
            {
                int end = index + oldValue.Length;
                bool isWord = !wholeWord || ((index == 0 || !IsWordChar(text[index - 1])) && (end == text.Length || !IsWordChar(text[end])));
                sb.Append(text, position, index - position).Append(isWord ? newValue : oldValue);
                position = end;
            }
            return sb.Append(text, position, text.Length - position).ToString();
        }

        /// <summary>
        /// The text without <paramref name="prefix"/> at its start, if it starts with it (ordinal).
        /// </summary>
        public static string TrimStart(this string text, string prefix)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(prefix) || !text.StartsWith(prefix, StringComparison.Ordinal))
                return text;
            return text.Substring(prefix.Length);
        }

        /// <summary>
        /// The text without <paramref name="suffix"/> at its end, if it ends with it (ordinal).
        /// </summary>
        public static string TrimEnd(this string text, string suffix)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(suffix) || !text.EndsWith(suffix, StringComparison.Ordinal))
                return text;
            return text.Substring(0, text.Length - suffix.Length);
        }

        /// <summary>
        /// Tells whether <paramref name="value"/> occurs in the text under the comparison (the
        /// .NET Framework lacks this overload; newer runtimes use their own).
        /// </summary>
        public static bool Contains(this string text, string value, StringComparison comparisonType)
        {
            return text.IndexOf(value, comparisonType) >= 0;
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';
    }
}

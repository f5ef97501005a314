/*
 * string.Replace(oldValue, newValue, StringComparison) for .NET Framework, where string lacks it
 * (023's XmlRepository). On .NET the instance method is used.
 */
using System;
using System.Text;

namespace Veldevik.Common
{
    public static class StringReplaceExtensions
    {
#if NETFRAMEWORK
        /// <summary>
        /// Replaces every occurrence of <paramref name="oldValue"/>, compared by <paramref name="comparisonType"/>.
        /// </summary>
        public static string Replace(this string text, string oldValue, string newValue, StringComparison comparisonType)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue))
                return text;
            var sb = new StringBuilder(text.Length);
            int start = 0;
            int index;
            while ((index = text.IndexOf(oldValue, start, comparisonType)) >= 0)
            {
                sb.Append(text, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }

            return sb.Append(text, start, text.Length - start).ToString();
        }
#endif
    }
}

/*
 * String helpers shared by all parts.
 */
using System.Text;

namespace Veldevik.Common
{
    public static class StringExtensions
    {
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
    }
}

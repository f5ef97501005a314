/*
 * Splits a text into its lines (078 LuaRepository filters a server's markdown line by line).
 */
namespace Veldevik.Common
{
    public static class StringLineExtensions
    {
        /// <summary>
        /// The lines of the text, split at "\r\n", "\n" or "\r" (the breaks are dropped).
        /// </summary>
        public static string[] SplitToLines(this string text)
        {
            return text.Split(new[] { "\r\n", "\n", "\r" }, System.StringSplitOptions.None);
        }
    }
}

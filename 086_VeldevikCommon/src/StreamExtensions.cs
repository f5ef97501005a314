/*
 * Stream helpers shared by all parts.
 */
using System.IO;

namespace Veldevik.Common
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the rest of the stream as text (encoding from its byte order mark, else UTF-8).
        /// </summary>
        public static string GetAllText(this Stream stream)
        {
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// A readable stream holding the text as UTF-8.
        /// </summary>
        public static Stream CreateStreamFromString(this string text)
        {
            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty));
        }
    }
}

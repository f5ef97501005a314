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
    }
}

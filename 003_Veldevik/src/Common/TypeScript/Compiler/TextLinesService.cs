/*
 * Splits text into lines, returns the first line, and joins lines back, all through StringReader
 * and StringWriter line handling.
 */
using System.Collections.Generic;
using System.IO;

namespace Veldevik.Common.TypeScript.Compiler
{
    public static class TextLinesService
    {
        public static IEnumerable<string> SplitIntoLines(string text)
        {
            using (var sr = new StringReader(text))
            {
                string line;
                while ((line = sr.ReadLine()) != null) yield return line;
            }
        }

        public static string GetFirstLine(string text)
        {
            using (var sr = new StringReader(text))
            {
                string line;
                while ((line = sr.ReadLine()) != null) return line;
            }

            // Reached only for empty text, since ReadLine then returns null at once.
            return null;
        }

        public static string CombineLines(IEnumerable<string> lines)
        {
            using (var sr = new StringWriter())
            {
                // Every line, including the last, gets a trailing newline, so rejoining split text
                // that lacked a final newline adds one.
                foreach (var line in lines) sr.WriteLine(line);
                return sr.ToString();
            }
        }
    }
}

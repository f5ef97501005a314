using System;
using System.IO;
using System.Text;
using Veldevik.ExtensibilityStudio.Deployment.Files.Transactions;

namespace Veldevik.ExtensibilityStudio.Deployment.Files
{
    /// <summary>
    /// Passes every line of a text file through a transform. Line breaks and the file's encoding
    /// (with or without byte order mark) are kept as they were.
    /// </summary>
    public static class TextFileRewriter
    {
        public static void Rewrite(ITransactionalFileManager transactionalFileManager, FileInfo file,
            Func<string, string> processLine)
        {
            string text = ReadAllText(file, out Encoding encoding);
            string newText = RewriteText(text, processLine);
            // Unchanged files are not written at all.
            if (newText != text)
                transactionalFileManager.WriteAllText(file.FullName, newText, encoding);
        }

        public static bool CheckRewriteCouldMakeChanges(FileInfo file, Func<string, string> processLine)
        {
            string text = ReadAllText(file, out _);
            return RewriteText(text, processLine) != text;
        }

        private static string ReadAllText(FileInfo file, out Encoding encoding)
        {
            using (var reader = new StreamReader(file.FullName, new UTF8Encoding(false), true))
            {
                string text = reader.ReadToEnd();
                encoding = reader.CurrentEncoding;
                return text;
            }
        }

        private static string RewriteText(string text, Func<string, string> processLine)
        {
            var result = new StringBuilder(text.Length);
            int start = 0;
            while (start < text.Length)
            {
                int newLine = text.IndexOf('\n', start);
                int end = newLine == -1 ? text.Length : newLine + 1;
                int lineEnd = newLine == -1 ? text.Length
                    : newLine > start && text[newLine - 1] == '\r' ? newLine - 1 : newLine;

                result.Append(processLine(text.Substring(start, lineEnd - start)));
                result.Append(text, lineEnd, end - lineEnd);
                start = end;
            }
            return result.ToString();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Veldevik.Common;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// File names and languages of a XAML form and its code-behind.
    /// </summary>
    public static class FormFilesUtility
    {
        /// <summary>
        /// The language of a code file by its extension, or null when no registered language has it.
        /// </summary>
        public static Language TryDetectLanguageFromFileName(string fileName)
        {
            Check.NonNullOrEmpty(fileName, "fileName");
            return LanguageServices.TryGetSupportedLanguageByExtension(Path.GetExtension(fileName).ToLowerInvariant());
        }

        /// <summary>
        /// The language of a code file by its extension; an unknown extension is reported (throws).
        /// </summary>
        public static Language DetectLanguageFromFileName(string fileName)
        {
            var language = TryDetectLanguageFromFileName(fileName);
            if (language == null)
                LanguageServices.ReportError(
                    string.Format("Unsuported language file extension: {0}.", Path.GetExtension(fileName)));
            return language;
        }

        /// <summary>
        /// The code-behind of a XAML file: "Main.xaml" with ".cs" gives "Main.xaml.cs".
        /// </summary>
        public static string GetUserCodeFileName(string xamlFileName, Language userCodeLanguage)
        {
            return xamlFileName + userCodeLanguage.Extension;
        }

        /// <summary>
        /// The language of the code-behind file that exists beside the XAML file; null when there is none.
        /// </summary>
        /// <exception cref="Exception">Code-behind files of several languages exist.</exception>
        public static Language TryFindUserCodeFile(string xamlFilePath)
        {
            var found = LanguageServices.Services.Keys
                .Where(x => File.Exists(GetUserCodeFileName(xamlFilePath, x))).ToList();
            if (found.Count > 1)
                throw new Exception("Multiple code-behind files of different languages found for the same .xaml file: " +
                    string.Join(", ", found.Select(x => GetUserCodeFileName(xamlFilePath, x))));

            return found.FirstOrDefault();
        }

        public static Language FindUserCodeFile(string xamlFilePath)
        {
            var language = TryFindUserCodeFile(xamlFilePath);
            if (language == null)
                LanguageServices.ReportError(string.Format("No code-behind file found for the .xaml file: {0}", xamlFilePath));
            return language;
        }

        /// <summary>
        /// Inserts text at a zero-based line and column; the code's line endings and any trailing
        /// line break are kept.
        /// </summary>
        internal static string InsertTextIntoCode(string code, string text, int lineIndex, int columnIndex)
        {
            var lines = SplitTextIntoLines(code).ToArray();
            lines[lineIndex] = lines[lineIndex].Insert(columnIndex, text);
            var offset = 0;
            for (int i = 0; i < lineIndex; i++)
            {
                var next = code.IndexOfAny(new[] { '\r', '\n' }, offset);
                offset = next + (code[next] == '\r' && next + 1 < code.Length && code[next + 1] == '\n' ? 2 : 1);
            }
            return code.Insert(offset + columnIndex, text);
        }

        static IEnumerable<string> SplitTextIntoLines(string text)
        {
            using (var sr = new StringReader(text))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                    yield return line;
            }
        }
    }
}

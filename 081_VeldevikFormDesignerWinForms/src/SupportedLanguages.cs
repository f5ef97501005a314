using System.Collections.Generic;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// All languages supported by form designer.
    /// </summary>
    public static class SupportedLanguages
    {
        /// <summary>
        /// CSharp language.
        /// </summary>
        public const string CSharp = "CSharp";

        /// <summary>
        /// VisualBasic language.
        /// </summary>
        public const string VisualBasic = "VisualBasic";

        /// <summary>
        /// TypeScript language.
        /// </summary>
        public const string TypeScript = "TypeScript";

        /// <summary>
        /// JavaScript language.
        /// </summary>
        public const string JavaScript = "Javacript";

        /// <summary>
        /// Python language.
        /// </summary>
        public const string Python = "Python";

        /// <summary>
        /// Gets all languages, supported by form designer.
        /// </summary>
        /// <value>The supported languages.</value>
        public static IEnumerable<string> All { get { return all; } }

        /// <summary>
        /// The order here is the order in which All enumerates the languages.
        /// </summary>
        private static string[] all = new string[]
        {
            CSharp,
            VisualBasic,
            TypeScript,
            JavaScript,
            Python,
        };
    }
}

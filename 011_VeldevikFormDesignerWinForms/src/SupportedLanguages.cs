using System.Collections.Generic;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Supported languages.
    /// </summary>
    public static class SupportedLanguages
    {
        /// <summary>
        /// C# language.
        /// </summary>
        public const string CSharp = "CSharp";

        /// <summary>
        /// Visual basic language.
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
        /// Gets all languages.
        /// </summary>
        public static IEnumerable<string> All
        {
            get { return all; }
        }

        /// <summary>
        /// Holds the same literal values as the constants above; both places must change together.
        /// </summary>
        private static string[] all = new string[]
        {
            "CSharp",
            "VisualBasic",
            "TypeScript",
            "Javacript",
            "Python",
        };
    }
}

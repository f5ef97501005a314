/*
 * The TextMate colouring, smart indent and smart format that LspParser uses beside the language
 * server: a TextMateParser whose grammar is chosen by LanguageExtension (else by the file name) and
 * which reparses lazily once the parser has marked it dirty.
 */
using System.ComponentModel;
using System.IO;
using Veldevik.Syntax.Parsers.TextMate;

namespace Veldevik.Syntax.Parsers.Lsp
{
    [ToolboxItem(false)]
    public class TextMateTokenizer : TextMateParser
    {
        private string languageExtension = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether the text changed since the last parse.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// Gets or sets the extension (such as ".py") whose grammar is loaded.
        /// </summary>
        public string LanguageExtension
        {
            get => languageExtension;
            set
            {
                if (languageExtension != value)
                {
                    languageExtension = value ?? string.Empty;
                    UpdateGrammar();
                }
            }
        }

        /// <summary>
        /// Reparses the text when it changed since the last parse.
        /// </summary>
        public void ReparseIfNeeded()
        {
            if (IsDirty)
            {
                IsDirty = false;
                ReparseText();
            }
        }

        /// <summary>
        /// Loads a TextMate theme file; false when it can't be read.
        /// </summary>
        public bool LoadThemeFromPath(string path)
        {
            return LanguageDefinition.LoadThemeFromPath(path);
        }

        /// <summary>
        /// Loads a TextMate theme from a stream; false when it can't be read.
        /// </summary>
        public bool LoadThemeFromStream(Stream stream)
        {
            return LanguageDefinition.LoadThemeFromStream(stream);
        }

        /// <inheritdoc/>
        protected override string GetGrammarExtension()
        {
            return string.IsNullOrEmpty(languageExtension) ? base.GetGrammarExtension() : languageExtension;
        }
    }
}

/*
 * Completion and hover repository for Python that takes everything from the LSP base but cuts
 * documentation text to 500 characters before it is shown.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Veldevik.Syntax;

namespace Veldevik.Syntax.Parsers.Lsp.Python
{
    /// <inheritdoc/>
    public class PythonRepository : LspRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PythonRepository"/> class.
        /// </summary>
        public PythonRepository(
            ILspDocumentProvider documentProvider,
            ISyntaxTree syntaxTree)
            : base(true, documentProvider, syntaxTree)
        {
        }

        /// <inheritdoc />
        protected override string GetMarkedStringsText(Container<MarkedString> strings)
        {
            // The base joins the marked strings first, so the limit applies to the combined text.
            return LimitDocumentationTextLength(base.GetMarkedStringsText(strings));
        }

        /// <inheritdoc />
        protected override string GetMarkupHtml(string @string)
        {
            // The order matters: the raw text is cut, converted from plain text to HTML, and only
            // then passed to the base.
            return base.GetMarkupHtml(PlainTextToHtml(LimitDocumentationTextLength(@string)));
        }

        /// <summary>
        /// Limits text length up to some large value not to hang the editor
        /// </summary>
        private static string LimitDocumentationTextLength(string text)
        {
            if (text.Length <= 500)
                return text;

            // Example: a 600-character text becomes its first 500 characters followed by "...",
            // 503 characters in all.
            return text.Substring(0, 500) + "...";
        }
    }
}

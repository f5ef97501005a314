/*
 * Completion repository for Java that caps documentation text from the language server at 500
 * characters before it is shown, for both marked strings and markup.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace Veldevik.Syntax.Parsers.Lsp.Java
{
    /// <inheritdoc/>
    public class JavaRepository : LspRepository
    {
        private const int MaxTextLengthToShow = 500;

        /// <inheritdoc/>
        public JavaRepository(ILspDocumentProvider documentProvider, ISyntaxTree syntaxTree) : base(
                caseSensitive: true,
                documentProvider,
                syntaxTree)
        {
        }

        /// <inheritdoc/>
        protected override string GetMarkedStringsText(Container<MarkedString> strings)
        {
            return LimitDocumentationTextLength(base.GetMarkedStringsText(strings));
        }

        /// <inheritdoc/>
        protected override string GetMarkupHtml(string @string)
        {
            // Truncation happens before the HTML conversion so the cut never splits generated
            // markup. For example, a 650-character text becomes 500 characters followed by '...'.
            return base.GetMarkupHtml(PlainTextToHtml(LimitDocumentationTextLength(@string)));
        }

        private static string LimitDocumentationTextLength(string text)
        {
            if (text.Length > MaxTextLengthToShow)
            {
                return text.Substring(0, MaxTextLengthToShow) + "...";
            }

            return text;
        }
    }
}

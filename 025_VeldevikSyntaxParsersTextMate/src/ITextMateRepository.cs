using System.Collections.Generic;
using System.Drawing;

using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.TextMate
{
    /// <summary>
    /// Code completion of the TextMate parser: the words its grammar found in the document, and
    /// the snippets of the language.
    /// </summary>
    public interface ITextMateRepository : ICodeCompletionRepository
    {
        /// <summary>
        /// Fills <paramref name="e"/> for the completion it asks for.
        /// </summary>
        /// <param name="e">The completion asked for; receives the provider to show.</param>
        /// <param name="text">The text of the line at the caret.</param>
        /// <param name="position">The caret position (column, line).</param>
        /// <param name="tokens">The words of the document, each with its scope name.</param>
        void CodeCompletion(CodeCompletionArgs e, string text, Point position, IDictionary<string, string> tokens);

        /// <summary>
        /// Lists the words of the document and the snippets of the language.
        /// </summary>
        void ListMembers(CodeCompletionArgs e, string text, Point position, IDictionary<string, string> tokens);
    }
}

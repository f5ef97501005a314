/*
 * Turns Roslyn text spans into line and column positions of the parsed text.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    using SyntaxTree = Microsoft.CodeAnalysis.SyntaxTree;

    /// <summary>
    /// Resolves spans of a syntax tree to line positions.
    /// </summary>
    public class SpanResolver
    {
        private readonly SyntaxTree tree;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpanResolver"/> class.
        /// </summary>
        /// <param name="tree">Syntax tree the spans belong to.</param>
        public SpanResolver(SyntaxTree tree)
        {
            this.tree = tree;
        }

        /// <summary>
        /// Gets the line span (zero-based lines and characters) of a span of the tree's text.
        /// </summary>
        public FileLinePositionSpan GetLineSpan(TextSpan span)
        {
            return tree.GetLineSpan(span);
        }
    }
}

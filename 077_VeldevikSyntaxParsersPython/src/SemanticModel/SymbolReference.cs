/*
 * Records one use of a symbol: the node where it appears, that node's full range, and a location
 * built from the node. The semantic model keeps one per node per symbol.
 */
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Class of the reference to symbol.
    /// </summary>
    public class SymbolReference
    {
        /// <summary>
        /// Gets or sets the <see cref="SymbolLocation"/>.
        /// </summary>
        /// <value>A <see cref="Common.SymbolLocation"/>.</value>
        public SymbolLocation Location { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IRange">Range</see>.
        /// </summary>
        /// <value>A <see cref="IRange">Range</see>.</value>
        public IRange Span { get; set; }

        /// <summary>
        /// <see cref="ISyntaxNode">Node</see>.
        /// </summary>
        /// <value>A <see cref="ISyntaxNode">Node</see>.</value>
        public ISyntaxNode Node { get; set; }

        /// <summary>
        /// Returns <see cref="Range">range</see> for the reference name.
        /// </summary>
        public IRange GetNameSpan()
        {
            if (Node != null)
                return Node.GetNameRange();
            var point = new System.Drawing.Point(Location.Column, Location.Line);
            var sym = Location.Symbol as IPythonSymbol;
            var length = (sym != null) ? sym.Name.Length : 0;
            return new Range(point, new System.Drawing.Point(point.X + length, point.Y));
        }
    }
}

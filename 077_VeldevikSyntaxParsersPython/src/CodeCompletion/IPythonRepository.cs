using System.Collections.Generic;
using System.Drawing;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Python.SemanticModel;

namespace Veldevik.Syntax.Parsers.Python.CodeCompletion
{
    /// <summary>
    /// Represents the methods of the Python Repository.
    /// </summary>
    public interface IPythonRepository : ICodeCompletionRepository
    {
        /// <summary>
        /// Return the declaration for the given node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>An object for the given node.</returns>
        IPythonSymbol FindDeclaration(IPythonSemanticModel model, ISyntaxNode node);

        /// <summary>
        /// Returns a list of referencess.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>An object with references.</returns>
        IList<SymbolReference> GetReferences(IPythonSemanticModel model, ISyntaxNode node);

        // GetQuickInfo(IPythonSymbol)
        /// <summary>
        /// Returns an <see cref="QuickInfo"/> object.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <returns>An <see cref="QuickInfo"/> object.</returns>
        IQuickInfo GetQuickInfo(IPythonSymbol symbol);

        /// <summary>
        /// Returns an object of a type that implements the <see cref="IListMembers"/> interface.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="position">The position.</param>
        /// <returns>The list of members.</returns>
        IListMembers ListMembers(IPythonSemanticModel model, ISyntaxNode node, Point position);

        // ParameterInfo(IPythonSemanticModel, ISyntaxNode, int)
        /// <summary>
        /// Returns an object of an <see cref="IPythonMethodSymbol"/> type
        /// that follows by a method name at the given position.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="argumentIndex">The argument index.</param>
        /// <returns>
        /// The found <see cref="IPythonMethodSymbol"/> or <b>null</b>.
        /// </returns>
        IParameterInfo ParameterInfo(IPythonSemanticModel model, ISyntaxNode node, int argumentIndex);
    }
}

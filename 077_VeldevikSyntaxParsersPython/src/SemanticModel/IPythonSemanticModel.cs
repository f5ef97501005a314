/*
 * Declares the queries an editor makes of a semantic model: the symbol behind a syntax node, a
 * symbol's references, and a node's or symbol's type. The model is filled from a parser through
 * Build.
 */
using Veldevik.Common.Python;
using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public interface IPythonSemanticModel
    {
        ICodeEnvironment CodeEnvironment { get; set; }

        IPythonModuleSymbol ModuleSymbol { get; }

        bool IsGlobal { get; set; }

        IPythonSymbol GetSymbol(ISyntaxNode node);

        IList<SymbolReference> GetReferences(IPythonSymbol symbol);

        IPythonTypeSymbol GetSymbolType(ISyntaxNode node);

        /// <summary>
        /// The out flag returns static status together with the resolved type.
        /// </summary>
        IPythonTypeSymbol GetSymbolType(ISyntaxNode node, out bool isStatic);

        IPythonTypeSymbol GetSymbolType(IPythonSymbol symbol, out bool isStatic);

        void Build(PythonParser parser);
    }
}

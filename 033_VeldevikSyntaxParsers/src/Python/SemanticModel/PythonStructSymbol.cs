/*
 * Marks a class symbol as a struct by overwriting its symbol kind once the base constructor has
 * set the name and container.
 */
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class PythonStructSymbol : PythonClassSymbol
    {
        public PythonStructSymbol(string name, IPythonSymbol containingSymbol)
            : base(name, containingSymbol)
        {
            SymbolKind = PythonSymbolKind.Struct;
        }
    }
}

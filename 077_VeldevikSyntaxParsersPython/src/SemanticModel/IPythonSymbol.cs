/*
 * Describes one symbol: its name, kind, position, scope and containing symbol and module, with
 * methods that give its display name and data-type text.
 */
using System.Drawing;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public interface IPythonSymbol
    {
        string Name { get; set; }

        string Description { get; set; }

        PythonSymbolKind SymbolKind { get; set; }

        IPythonSymbol ContainingSymbol { get; }

        IPythonModuleSymbol ContainingModule { get; }

        Point Location { get; set; }

        PythonScope Scope { get; set; }

        bool IsStatic { get; }

        string GetDisplayName();

        string GetDataType();
    }
}

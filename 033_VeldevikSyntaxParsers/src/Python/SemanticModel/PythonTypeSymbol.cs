/*
 * Gives a plain symbol the type-symbol interface without adding members or behaviour of its own.
 */
namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class PythonTypeSymbol : PythonSymbol, IPythonTypeSymbol
    {
        public PythonTypeSymbol(string name, IPythonSymbol containingSymbol)
            : base(name, containingSymbol)
        {
        }
    }
}

/*
 * Lists the kinds of symbol that a model can hold.
 */
namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public enum PythonSymbolKind
    {
        /// <summary>
        /// None is zero, so an unset kind reads as None, and the members after it count up from
        /// one.
        /// </summary>
        None = 0,
        Module,
        Include,
        Class,
        Struct,
        LocalVar,
        Method,
        Parameter,
        Field,
        Property,
        Block
    }
}

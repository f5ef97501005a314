namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// A symbol that is a type (a class, a module, a built-in type).
    /// </summary>
    public interface IPythonTypeSymbol : IPythonSymbol
    {
    }
}

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Represents imported module symbol.
    /// </summary>
    public interface IPythonAliasSymbol : IPythonSymbol
    {
        /// <summary>
        /// Gets the reference symbol.
        /// </summary>
        /// <value>The reference symbol.</value>
        IPythonSymbol ReferenceSymbol { get; }
    }
}

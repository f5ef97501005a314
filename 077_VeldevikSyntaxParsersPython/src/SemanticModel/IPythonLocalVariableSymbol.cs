namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Represents local variable symbol.
    /// </summary>
    public interface IPythonLocalVariableSymbol : IPythonSymbol
    {
        /// <summary>
        /// Gets or sets the type of the variable.
        /// </summary>
        /// <value>The type of the variable.</value>
        IPythonTypeSymbol VariableType { get; set; }
    }
}

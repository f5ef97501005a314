namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Represents the field symbol.
    /// </summary>
    public interface IPythonFieldSymbol : IPythonSymbol
    {
        /// <summary>
        /// Gets or sets the type of the field.
        /// </summary>
        /// <value>The type of the field.</value>
        IPythonTypeSymbol FieldType { get; set; }
    }
}

using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Represents metod symbol.
    /// </summary>
    public interface IPythonMethodSymbol : IPythonSymbol
    {
        /// <summary>
        /// Gets or sets the type of the return.
        /// </summary>
        /// <value>The type of the return.</value>
        IPythonTypeSymbol ReturnType { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        IList<IPythonParameterSymbol> Parameters { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is constructor.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is constructor; otherwise, <c>false</c>.
        /// </value>
        bool IsConstructor { get; }

        /// <summary>
        /// Gets or sets the optional parameter.
        /// </summary>
        /// <value>The optional parameter.</value>
        int OptionalParameter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [open arguments].
        /// </summary>
        /// <value><c>true</c> if [open arguments]; otherwise, <c>false</c>.</value>
        bool OpenArgs { get; set; }
    }
}

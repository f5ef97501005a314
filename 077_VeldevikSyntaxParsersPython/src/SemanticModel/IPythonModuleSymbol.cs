using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Represents module global symbol.
    /// </summary>
    public interface IPythonModuleSymbol : IPythonClassSymbol, IPythonTypeSymbol, IPythonSymbol
    {
        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        /// <value>The file name.</value>
        string FileName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is global.
        /// </summary>
        /// <value><c>true</c> if this instance is global; otherwise, <c>false</c>.</value>
        bool IsGlobal { get; set; }

        /// <summary>
        /// Gets the imports.
        /// </summary>
        /// <value>The imports.</value>
        IList<IPythonImportSymbol> Imports { get; }

        /// <summary>
        /// Gets the global variables.
        /// </summary>
        /// <value>The global variables.</value>
        IDictionary<string, IPythonSymbol> GlobalVariables { get; }

        /// <summary>
        /// Gets the global types.
        /// </summary>
        /// <value>The global types.</value>
        IList<IPythonTypeSymbol> GlobalTypes { get; }

        /// <summary>
        /// Finds the global variable.
        /// </summary>
        /// <param name="name">The variable name.</param>
        IPythonSymbol FindGlobalVariable(string name);

        /// <summary>
        /// Adds the global variable.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        void AddGlobalVariable(IPythonSymbol symbol);
    }
}

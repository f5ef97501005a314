using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Represents imported module symbol.
    /// </summary>
    public interface IPythonImportSymbol : IPythonSymbol
    {
        /// <summary>Gets or sets the name of the module.</summary>
        /// <value>The name of the module.</value>
        string ModuleName { get; set; }

        /// <summary>
        /// Gets or sets the alias.
        /// </summary>
        /// <value>The alias.</value>
        string Alias { get; set; }

        /// <summary>Gets the optional declarations.</summary>
        /// <value>The declarations.</value>
        IDictionary<string, string> Declarations { get; }

        /// <summary>Gets or sets the module.</summary>
        /// <value>The module.</value>
        IPythonModuleSymbol Module { get; set; }

        /// <summary>Finds the declaration.</summary>
        /// <param name="reference">The reference.</param>
        IPythonSymbol FindDeclaration(string reference);

        /// <summary>Adds the declaration.</summary>
        /// <param name="declration">The declration.</param>
        /// <param name="alias">The alias.</param>
        void AddDeclaration(string declration, string alias);
    }
}

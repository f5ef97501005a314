using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Represents the block of symbols.
    /// </summary>
    public interface IPythonBlockSymbol : IPythonSymbol
    {
        /// <summary>
        /// Gets a list of block symbols.
        /// </summary>
        /// <value>The block symbols.</value>
        IList<IPythonSymbol> BlockMembers { get; set; }
    }
}

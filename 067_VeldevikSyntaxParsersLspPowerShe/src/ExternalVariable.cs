/*
 * Holds the name of a variable the host defines outside the script; the server process starter
 * turns a list of these into a generated module that declares them.
 */
using System;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    /// <summary>
    /// Represents a variable defined outside of the script execution context.
    /// </summary>
    public class ExternalVariable
    {
        public ExternalVariable(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// Variable name.
        /// </summary>
        public string Name { get; }
    }
}

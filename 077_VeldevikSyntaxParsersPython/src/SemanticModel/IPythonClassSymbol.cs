using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Represents a class symbol.
    /// </summary>
    public interface IPythonClassSymbol : IPythonTypeSymbol, IPythonSymbol
    {
        /// <summary>
        /// Gets the base type.
        /// </summary>
        /// <value>The base type.</value>
        IPythonClassSymbol BaseType { get; set; }

        /// <summary>
        /// Gets the members.
        /// </summary>
        /// <value>The members.</value>
        IList<IPythonSymbol> Members { get; }

        /// <summary>
        /// Gets the constructor.
        /// </summary>
        /// <value>The constructor.</value>
        IPythonSymbol Constructor { get; }

        /// <summary>
        /// Adds the field.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        void AddField(string fieldName);

        /// <summary>
        /// Finds the member.
        /// </summary>
        /// <param name="name">The name.</param>
        IPythonSymbol FindMember(string name);
    }
}

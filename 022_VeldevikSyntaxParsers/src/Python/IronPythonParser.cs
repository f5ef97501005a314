#region Using directives

using Veldevik.Common.Parsers.Python;

#endregion

namespace Veldevik.Syntax.Parsers.Python
{
    /// <summary>
    /// Represents a parser for IronPython code.
    /// </summary>
    public class IronPythonParser : PythonNETParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IronPythonParser"/> class.
        /// </summary>
        public IronPythonParser()
            : base()
        {
        }

        /// <summary>
        /// Creates semantic model.
        /// </summary>
        /// <returns><see cref="IPythonSemanticModel"/>.</returns>
        protected override SemanticModel.IPythonSemanticModel CreateSemanticModel()
        {
            // Overrides the Python.NET model so IronPython code is analysed with its own semantic
            // model; the parser otherwise inherits all behaviour from PythonNETParser.
            return new SemanticModel.IronPythonSemanticModel();
        }
    }
}

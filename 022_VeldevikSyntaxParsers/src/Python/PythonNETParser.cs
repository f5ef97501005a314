#region Using directives

using System.ComponentModel;

#endregion

namespace Veldevik.Syntax.Parsers.Python
{
    /// <summary>
    /// Represents a parser for Python.NET code.
    /// </summary>
    [ToolboxItem(true)]
    public class PythonNETParser : PythonParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PythonNETParser"/> class.
        /// </summary>
        public PythonNETParser()
            : base()
        {
        }

        /// <summary>
        /// Creates semantic model.
        /// </summary>
        /// <returns><see cref="IPythonSemanticModel"/>.</returns>
        protected override SemanticModel.IPythonSemanticModel CreateSemanticModel()
        {
            // Each call returns a new model instance, so no model state is shared between calls;
            // subclasses such as IronPythonParser replace this to supply their own model.
            return new SemanticModel.PythonNETSemanticModel();
        }
    }
}

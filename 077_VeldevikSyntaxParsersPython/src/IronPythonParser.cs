/*
 * Swaps in IronPython-specific parts for the Python parser by overriding its two factory hooks, so
 * analysis uses an IronPython semantic model and code completion uses an IronPython repository.
 */
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers;
using Veldevik.Syntax.Parsers.Python.SemanticModel;
using Veldevik.Syntax.Parsers.Python.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Python
{
    /// <summary>
    /// Represents IronPython parser.
    /// </summary>
    public class IronPythonParser : PythonParser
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
        protected override IPythonSemanticModel CreateSemanticModel()
        {
            // Each call returns a new model, and nothing is cached here.
            return new IronPythonSemanticModel();
        }

        /// <inheritdoc/>
        protected override ICodeCompletionRepository InternalCreateRepository()
        {
            // The repository gets this parser plus the case-sensitivity setting and syntax tree,
            // both read at the moment this method runs.
            return new IronPythonRepository(
                this,
                this.CaseSensitive,
                this.SyntaxTree);
        }
    }
}

using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Represents interface for debugger class for script engines.
    /// </summary>
    public interface IScriptDebugger : IScriptDebuggerBase
    {
        /// <summary>
        /// Gets or sets a value indicating the port number for DAP debugger.
        /// </summary>
        int ServerPortNumber { get; set; }
    }
}

using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Provides backwards compatible script breakpoints collection.
    /// </summary>
    public class ScriptBreakpoints : ScriptBreakpointsBase, IScriptBreakpoints, IUpdate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptBreakpoints"/> class.
        /// </summary>
        /// <param name="debugger">Owner of this object.</param>
        public ScriptBreakpoints(IScriptDebuggerBase debugger)
            : base(debugger)
        {
        }
    }
}

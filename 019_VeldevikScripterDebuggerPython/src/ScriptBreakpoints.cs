using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Common;
using Veldevik.Scripter.IDE;

namespace Veldevik.Scripter.Debugger.Python
{
    /// <summary>
    /// The script debugger internal class to keep track of set breakpoints.
    /// </summary>
    public class ScriptBreakpoints : ScriptBreakpointsBase, IScriptBreakpoints
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptBreakpoints"/> class.
        /// </summary>
        /// <param name="debugger">The debugger that owns these breakpoints.</param>
        public ScriptBreakpoints(IScriptDebuggerBase debugger) 
            : base(debugger)
        {
        }

        /// <summary>
        /// Does the actual enabling or disabling of the breakpoint.
        /// </summary>
        /// <param name="breakpoint">The breakpoint.</param>
        /// <param name="enable">The enable.</param>
        protected override void EnableBreakpointInternal(Breakpoint breakpoint, bool enable)
        {
            (Debugger as IScriptDebugger)?.EnableBreakpoint(breakpoint.FilePath, breakpoint.LineNumber, enable);
        }

        /// <summary>
        /// Does the actual removal of the breakpoints.
        /// </summary>
        /// <param name="breakpoint">The breakpoint.</param>
        protected override void RemoveBreakpointInternal(Breakpoint breakpoint)
        {
            (Debugger as IScriptDebugger)?.RemoveBreakpoint(breakpoint.FilePath, breakpoint.LineNumber);
        }

        /// <summary>
        /// Does the actual addition of the breakpoint.
        /// </summary>
        /// <param name="breakpoint">The breakpoint.</param>
        protected override void AddBreakpointInternal(Breakpoint breakpoint)
        {
            (Debugger as IScriptDebugger)?.AddBreakpoint(breakpoint.FilePath, breakpoint.LineNumber);
        }
    }
}

namespace Veldevik.Scripter.Debugger.Python
{
    /// <summary>
    /// Represents a list of debugger breakpoints.
    /// </summary>
    public class ScriptBreakpoints : ScriptBreakpointsBase, IScriptBreakpoints
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptBreakpoints"/> class.
        /// </summary>
        /// <param name="debugger">Script debugger.</param>
        public ScriptBreakpoints(IScriptDebuggerBase debugger)
            : base(debugger)
        {
        }

        /// <inheritdoc/>
        protected override void EnableBreakpointInternal(Breakpoint breakpoint, bool enable)
        {
            (Debugger as IScriptDebugger)?.EnableBreakpoint(breakpoint.FilePath, breakpoint.LineNumber, enable);
        }

        /// <inheritdoc/>
        protected override void RemoveBreakpointInternal(Breakpoint breakpoint)
        {
            (Debugger as IScriptDebugger)?.RemoveBreakpoint(breakpoint.FilePath, breakpoint.LineNumber);
        }

        /// <inheritdoc/>
        protected override void AddBreakpointInternal(Breakpoint breakpoint)
        {
            (Debugger as IScriptDebugger)?.AddBreakpoint(breakpoint.FilePath, breakpoint.LineNumber);
        }
    }
}

using Veldevik.Common.TypeScript;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Debugger.TypeScript
{
    /// <inheritdoc/>
    public class ScriptBreakpoints : ScriptBreakpointsBase, IScriptBreakpoints
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptBreakpoints"/> class.
        /// </summary>
        /// <param name="debugger">The debugger.</param>
        public ScriptBreakpoints(IScriptDebuggerBase debugger)
            : base(debugger)
        {
        }

        /// <inheritdoc/>
        protected override void EnableBreakpointInternal(Breakpoint breakpoint, bool enable)
        {
            // Debuggers that do not implement IScriptDebugger leave the enable request
            // unforwarded.
            if (Debugger is IScriptDebugger scriptDebugger)
            {
                // This is not awaited and may complete after the method returns.
                scriptDebugger.EnableBreakpointAsync(breakpoint, enable);
            }
        }

        /// <inheritdoc/>
        protected override void RemoveBreakpointInternal(Breakpoint breakpoint)
        {
            // Removal reaches the debugger when it implements IScriptDebugger.
            // For any other debugger, nothing is forwarded.
            var task = (Debugger as IScriptDebugger)?
                .RemoveBreakpointAsync(breakpoint);
        }

        /// <inheritdoc/>
        protected override void AddBreakpointInternal(Breakpoint breakpoint)
        {
            // The returned task is not awaited, so this method returns before the debugger has
            // added the breakpoint.
            var task = (Debugger as IScriptDebugger)?
                .AddBreakpointAsync(breakpoint);
        }
    }
}

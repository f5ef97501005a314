/*
 * Routes breakpoint add, enable and remove requests from the base class to the debugger passed to
 * the constructor. Each override casts that debugger to IScriptDebugger and forwards the
 * breakpoint to the matching async method; if the cast fails, the request does nothing.
 */
namespace Veldevik.Scripter.Debugger.TypeScript
{
    using Veldevik.Scripter;
    using Veldevik.Scripter.Debugger;

    using BaristaLabs.ChromeDevTools.Runtime.Debugger;

    // #ScriptDebugger# 
    public class ScriptBreakpoints : ScriptBreakpointsBase, IScriptBreakpoints
    {
        public ScriptBreakpoints(IScriptDebuggerBase debugger)
            : base(debugger)
        {
        }

        /// <summary>
        /// The enable flag is passed through unchanged, so the same call serves both enabling and
        /// disabling.
        /// </summary>
        protected override void EnableBreakpointInternal(Breakpoint breakpoint, bool enable)
        {
            (Debugger as IScriptDebugger)?.EnableBreakpointAsync(breakpoint, enable);
        }

        /// <summary>
        /// If the debugger is not an IScriptDebugger, the removal is silently dropped.
        /// </summary>
        protected override void RemoveBreakpointInternal(Breakpoint breakpoint)
        {
            (Debugger as IScriptDebugger)?.RemoveBreakpointAsync(breakpoint);
        }

        protected override void AddBreakpointInternal(Breakpoint breakpoint)
        {
            (Debugger as IScriptDebugger)?.AddBreakpointAsync(breakpoint);
        }
    }
}

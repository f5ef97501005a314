/*
 * Breakpoint tracking for the C++ DAP debugger, taking all behaviour from ScriptBreakpointsBase
 * without overriding anything.
 */
namespace Veldevik.Scripter.Debugger.Dap.Cpp.Lldb
{
    using System.Diagnostics;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Models;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Requests;

    /// <summary>
    /// Script breakpoints.
    /// </summary>
    public class ScriptBreakpoints : ScriptBreakpointsBase
    {
        public ScriptBreakpoints(IScriptDebuggerBase debugger)
            : base(debugger)
        {
        }
    }
}

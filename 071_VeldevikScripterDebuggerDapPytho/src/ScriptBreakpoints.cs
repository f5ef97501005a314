/*
 * Python breakpoint list, which takes all of its behaviour from ScriptBreakpointsBase.
 */
namespace Veldevik.Scripter.Debugger.Dap.Python
{
    public class ScriptBreakpoints : ScriptBreakpointsBase, IScriptBreakpoints
	{
        public ScriptBreakpoints(IScriptDebuggerBase debugger) : base(debugger)
        {
        }
	}    
}

/*
 * Debugger interface that also exposes the script run being debugged.
 */
using Veldevik.Scripter.IronPython;

namespace Veldevik.Scripter.Debugger.IronPython
{
	public interface IScriptDebugger : IScriptDebuggerBase
	{
		IScriptRun ScriptRun { get; }
	}
}

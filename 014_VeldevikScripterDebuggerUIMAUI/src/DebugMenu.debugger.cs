/*
 * Reruns UpdateDebugButtons through BaseObject.Invoke whenever the assigned debugger changes
 * state.
 */
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
	public partial class DebugMenu
	{
		void Debugger_StateChanged(object? sender, DebuggerStateChangedEventArgs e)
		{
			BaseObject.Invoke(UpdateDebugButtons);
		}
	}
}

using System;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public interface IDebuggerBreakpointsPanel
    {
        event EventHandler<BreakpointClickEventArgs> BreakpointClick;

        IScriptDebuggerBase Debugger { get; set; }
    }
}

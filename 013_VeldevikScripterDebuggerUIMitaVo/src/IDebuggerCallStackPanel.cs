using System;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public interface IDebuggerCallStackPanel
    {
        event EventHandler<CallStackClickEventArgs> CallStackClick;

        IScriptDebuggerBase Debugger { get; set; }

        void SetFrames(StackFrame[] frames);
    }
}

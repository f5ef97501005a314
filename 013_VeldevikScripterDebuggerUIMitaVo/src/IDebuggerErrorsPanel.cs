using System;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public interface IDebuggerErrorsPanel
    {
        event EventHandler<ErrorClickEventArgs> ErrorClick;

        IScriptDebuggerBase Debugger { get; set; }
    }
}

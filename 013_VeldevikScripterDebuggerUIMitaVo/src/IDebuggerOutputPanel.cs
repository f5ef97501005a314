using System;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public interface IDebuggerOutputPanel
    {
        IScriptDebuggerBase Debugger { get; set; }

        void WriteLineAndWait(string text, OutputMessageKind kind = OutputMessageKind.Debug);

        void AddContextMenuAction(string title, Action action);
    }
}

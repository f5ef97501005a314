using System;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public interface IDebuggerThreadsPanel
    {
        event EventHandler<ThreadClickEventArgs> ThreadClick;

        IScriptDebuggerBase Debugger { get; set; }

        void SetThreads(ThreadInfo[] threads);
    }
}

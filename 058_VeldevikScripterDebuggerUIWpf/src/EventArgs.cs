namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    using System;
    using System.Collections.Generic;

    // The WPF panels' event data (the WinForms panels have the same in Veldevik.Scripter.Debugger.UI).

    public class AddToWatchClickEventArgs : EventArgs
    {
        public string Expression { get; set; }
    }

    public class BreakpointChangedEventArgs : EventArgs
    {
        public Breakpoint Breakpoint { get; set; }

        public IList<Breakpoint> Breakpoints { get; set; }
    }

    public class BreakpointClickEventArgs : EventArgs
    {
        public Breakpoint Breakpoint { get; set; }
    }

    public class CallStackClickEventArgs : EventArgs
    {
        public StackFrame StackFrame { get; set; }
    }

    public class ErrorClickEventArgs : EventArgs
    {
        public ScriptCompilationDiagnostic Error { get; set; }
    }

    public class ThreadClickEventArgs : EventArgs
    {
        public ThreadInfo Thread { get; set; }
    }

    public class WatchAddedEventArgs : EventArgs
    {
        public string Expression { get; set; }
    }
}

namespace Veldevik.Scripter.Debugger.UI
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides data for the event raised when an expression is to be added to the watches.
    /// </summary>
    public class AddToWatchClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        public string Expression { get; set; }
    }

    /// <summary>
    /// Provides data for the event raised when breakpoints change.
    /// </summary>
    public class BreakpointChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the changed breakpoint.
        /// </summary>
        public Breakpoint Breakpoint { get; set; }

        /// <summary>
        /// Gets or sets the list of breakpoints.
        /// </summary>
        public IList<Breakpoint> Breakpoints { get; set; }
    }

    /// <summary>
    /// Provides data for the event raised when a breakpoint is clicked.
    /// </summary>
    public class BreakpointClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the clicked breakpoint.
        /// </summary>
        public Breakpoint Breakpoint { get; set; }
    }

    /// <summary>
    /// Provides data for the event raised when a call stack frame is clicked.
    /// </summary>
    public class CallStackClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the clicked stack frame.
        /// </summary>
        public StackFrame StackFrame { get; set; }
    }

    /// <summary>
    /// Provides data for the event raised when a compilation error is clicked.
    /// </summary>
    public class ErrorClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the clicked error.
        /// </summary>
        public ScriptCompilationDiagnostic Error { get; set; }
    }

    /// <summary>
    /// Provides data for the event raised when a thread is clicked.
    /// </summary>
    public class ThreadClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the clicked thread.
        /// </summary>
        public ThreadInfo Thread { get; set; }
    }

    /// <summary>
    /// Provides data for the event raised when a watch is added.
    /// </summary>
    public class WatchAddedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        public string Expression { get; set; }
    }
}

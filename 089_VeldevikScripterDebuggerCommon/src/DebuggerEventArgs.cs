using System;

namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// Arguments of StateChanged.
    /// </summary>
    public class DebuggerStateChangedEventArgs : EventArgs
    {
        public DebuggerState OldState { get; set; }

        public DebuggerState NewState { get; set; }
    }

    /// <summary>
    /// Arguments of ExecutionStopped: why and where the debuggee paused.
    /// </summary>
    public class ExecutionStoppedEventArgs : EventArgs
    {
        public ExecutionStopReason StopReason { get; set; }

        public ExecutionPosition Position { get; set; }

        public ExceptionDescription Exception { get; set; }

        /// <summary>
        /// Tells whether another stop was at the same file and line with the same exception
        /// (type and message); false when either has no exception.
        /// </summary>
        public bool HasSamePositionAndException(ExecutionStoppedEventArgs other)
        {
            if (other == null || Exception == null || other.Exception == null)
                return false;
            if ((Position == null) != (other.Position == null))
                return false;
            if (Position != null
                && (!string.Equals(Position.File, other.Position.File, StringComparison.OrdinalIgnoreCase) || Position.Line != other.Position.Line))
                return false;
            return Exception.ExceptionType == other.Exception.ExceptionType && Exception.Message == other.Exception.Message;
        }
    }

    /// <summary>
    /// Arguments of ExecutionResumed.
    /// </summary>
    public class ExecutionResumedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of DebuggingStarted.
    /// </summary>
    public class DebuggingStartedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of DebuggingStopped.
    /// </summary>
    public class DebuggingStoppedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of StackFrameSwitched.
    /// </summary>
    public class StackFrameSwitchedEventArgs : EventArgs
    {
        public StackFrame Frame { get; set; }

        /// <summary>
        /// Gets or sets why the switch failed; null when it succeeded.
        /// </summary>
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Arguments of ActiveThreadChanged.
    /// </summary>
    public class ActiveThreadChangedEventArgs : EventArgs
    {
        public int ThreadId { get; set; }
    }

    /// <summary>
    /// Arguments of DebuggerErrorOccured: an error of the debugger or of the debugged script.
    /// </summary>
    public class DebuggerErrorOccuredEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Arguments of LogMessageReceived: output of the debuggee.
    /// </summary>
    public class LogMessageReceivedEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Arguments of SourceFileLocationResolve: a handler may map a file name the debuggee reports
    /// to a file on disk.
    /// </summary>
    public class SourceFileLocationResolveEventArgs : EventArgs
    {
        public SourceFileLocationResolveEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        public string ResolvedFileName { get; set; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// Arguments of the breakpoint list's events.
    /// </summary>
    public class BreakpointEventArgs : EventArgs
    {
        public BreakpointEventArgs(Breakpoint breakpoint)
        {
            Breakpoint = breakpoint;
        }

        public Breakpoint Breakpoint { get; }
    }
}

namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// State of a script debugger.
    /// </summary>
    public enum DebuggerState
    {
        /// <summary>
        /// No debugging session.
        /// </summary>
        None,

        /// <summary>
        /// A session is being started.
        /// </summary>
        Startup,

        /// <summary>
        /// The debuggee runs.
        /// </summary>
        Running,

        /// <summary>
        /// The debuggee is paused (breakpoint, step, break request or exception).
        /// </summary>
        Break,

        /// <summary>
        /// A stop has been requested and is under way.
        /// </summary>
        Stopping,
    }
}

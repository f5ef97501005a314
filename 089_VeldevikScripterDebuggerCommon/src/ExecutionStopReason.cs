namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// Why the debuggee paused.
    /// </summary>
    public enum ExecutionStopReason
    {
        /// <summary>
        /// A breakpoint was hit (also break on start).
        /// </summary>
        Breakpoint,

        /// <summary>
        /// The user asked to break.
        /// </summary>
        Break,

        /// <summary>
        /// A step finished.
        /// </summary>
        StepComplete,

        /// <summary>
        /// An exception was raised (first chance).
        /// </summary>
        ExceptionThrown,

        /// <summary>
        /// An exception was not handled by the script.
        /// </summary>
        Exception,

        /// <summary>
        /// The next statement was set.
        /// </summary>
        SetNextStatement,
    }
}

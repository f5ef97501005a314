using System;

namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// What a debugger can do beyond the basic commands.
    /// </summary>
    [Flags]
    public enum DebuggerCapabilities
    {
        None = 0,

        /// <summary>
        /// Step Into and Step Over may start a session, which then breaks on its first line.
        /// </summary>
        BreakOnStart = 1 << 0,

        /// <summary>
        /// Values of variables and expressions can be set.
        /// </summary>
        SetValue = 1 << 1,

        /// <summary>
        /// Threads can be listed while paused.
        /// </summary>
        Threads = 1 << 2,

        /// <summary>
        /// The debugger tells whether a position holds an active statement.
        /// </summary>
        ActiveStatements = 1 << 3,

        /// <summary>
        /// Run to a position is supported.
        /// </summary>
        RunToPosition = 1 << 4,

        /// <summary>
        /// The debugger can detach without ending the debugged process.
        /// </summary>
        CanDetachWithoutTerminatingProcess = 1 << 5,

        /// <summary>
        /// Exception breakpoints are supported.
        /// </summary>
        ExceptionHandling = 1 << 6,
    }
}

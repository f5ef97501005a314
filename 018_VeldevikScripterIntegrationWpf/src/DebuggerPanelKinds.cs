// WPF flavour of 057's DebuggerPanelKinds (same members, namespace Veldevik.Scripter.Integration.Wpf).
using System;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Specific panels kinds that can be shown by <see cref="IDebuggerPanels"/> implementaions.
    /// </summary>
    [Flags]
    public enum DebuggerPanelKinds
    {
        /// <summary>
        /// No panels.
        /// </summary>
        None = 0,

        /// <summary>
        /// Breakpoints debugger panel.
        /// </summary>
        Breakpoints = 1 << 0,

        /// <summary>
        /// Call stack debugger panel.
        /// </summary>
        CallStack = 1 << 1,

        /// <summary>
        /// Locals debugger panel.
        /// </summary>
        Locals = 1 << 2,

        /// <summary>
        /// Watches debugger panel.
        /// </summary>
        Watches = 1 << 3,

        /// <summary>
        /// Threads debugger panel.
        /// </summary>
        Threads = 1 << 4,

        /// <summary>
        /// Errors debugger panel.
        /// </summary>
        Errors = 1 << 5,

        /// <summary>
        /// Output debugger panel.
        /// </summary>
        Output = 1 << 6,

        /// <summary>
        /// Find results debugger panel.
        /// </summary>
        FindResults = 1 << 7,

        /// <summary>
        /// All the debugger panels.
        /// </summary>
        All =
            Breakpoints |
            CallStack |
            Locals |
            Watches |
            Threads |
            Errors |
            Output |
            FindResults,
    }
}

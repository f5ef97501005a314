using System;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// Defines panels, used in debugger's UI.
    /// </summary>
    [Flags]
    public enum DebuggerPanelKinds
    {
        /// <summary>
        /// None panels.
        /// </summary>
        None = 0,

        /// <summary>
        /// The panel where breakpoints are shown.
        /// </summary>
        Breakpoints = 0x1,

        /// <summary>
        /// The panel where call stack is shown.
        /// </summary>
        CallStack = 0x2,

        /// <summary>
        /// The panel where local variables are shown.
        /// </summary>
        Locals = 0x4,

        /// <summary>
        /// The panel where watches are shown and edited.
        /// </summary>
        Watches = 0x8,

        /// <summary>
        /// The panel where threads are shown.
        /// </summary>
        Threads = 0x10,

        /// <summary>
        /// The panel where errors are shown.
        /// </summary>
        Errors = 0x20,

        /// <summary>
        /// Output panel.
        /// </summary>
        Output = 0x40,

        /// <summary>
        /// The panel in which the results of the "Find all references" command are shown.
        /// </summary>
        FindResults = 0x80,

        /// <summary>
        /// All panels.
        /// </summary>
        All = 0xff,
    }
}

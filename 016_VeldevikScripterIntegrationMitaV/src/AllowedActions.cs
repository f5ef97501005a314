using System;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// Specifies actions which are allowed in the control.
    /// </summary>
    [Flags]
    public enum AllowedActions
    {
        /// <summary>
        /// No actions are specified.
        /// </summary>
        None = 0,

        /// <summary>
        /// Breakpoint toggle.
        /// </summary>
        BreakpointToggle = 0x1,

        /// <summary>
        /// Set next statement.
        /// </summary>
        SetNextStatement = 0x2,

        /// <summary>
        /// Go to definition.
        /// </summary>
        GotoDefinition = 0x4,

        /// <summary>
        /// Find all references.
        /// </summary>
        FindAllReferences = 0x8,

        /// <summary>
        /// Find all implementations.
        /// </summary>
        FindAllImplementations = 0x10,
    }
}

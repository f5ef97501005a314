// WPF flavour of 057's AllowedActions (same members, namespace Veldevik.Scripter.Integration.Wpf).
using System;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Specific commands that can be processed by <see cref="IDebugEdit"/> implementaions.
    /// </summary>
    [Flags]
    public enum AllowedActions
    {
        /// <summary>
        /// No editor commands.
        /// </summary>
        None = 0,

        /// <summary>
        /// Toggle a breakpoint editor command.
        /// </summary>
        BreakpointToggle = 1,

        /// <summary>
        /// Set next statement editor command.
        /// </summary>
        SetNextStatement = 2,

        /// <summary>
        /// Go to definition editor command.
        /// </summary>
        GotoDefinition = 4,

        /// <summary>
        /// Find all references in editor command.
        /// </summary>
        FindAllReferences = 8,

        /// <summary>
        /// Find all implementations in editor command.
        /// </summary>
        FindAllImplementations = 16,
    }
}

// WPF flavour of 057's DebugEditCommand (same members, namespace Veldevik.Scripter.Integration.Wpf).
namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Represents a specific request by editor to do something.
    /// </summary>
    public enum DebugEditCommand
    {
        /// <summary>
        /// Command processed when the user requests to find all references
        /// of the symbol at the caret by selecting 'Find All References'
        /// from the editor context menu.
        /// </summary>
        FindReferences,

        /// <summary>
        /// Command processed when the user requests to find all implementations
        /// of the symbol at the caret by selecting 'Find All Implementations'
        /// from the editor context menu.
        /// </summary>
        FindImplementations,

        /// <summary>
        /// Command processed when the user requests to go to a definition of a given symbol.
        /// </summary>
        GotoDefinition,
    }
}

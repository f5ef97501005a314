using Veldevik.Common;
using Veldevik.Editor;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// Explains various commands, handled by drop down menu in the status
    /// bar of the debug window.
    /// </summary>
    public enum DebugEditCommand
    {
        /// <summary>
        /// Finds all references to some object in script.
        /// </summary>
        FindReferences,

        /// <summary>
        /// Finds all implementations of interface method.
        /// </summary>
        FindImplementations,

        /// <summary>
        /// Finds the definition of some object in the script.
        /// </summary>
        GotoDefinition,
    }
}

using System;
using Veldevik.Scripter.Debugger.UI.MitaVo;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// Provides information about a <see cref="DebugEditCommand"/> executed in the
    /// <see cref="DebugCodeEdit"/>.
    /// </summary>
    public class DebugEditCommandExecutedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DebugEditCommandExecutedEventArgs"/>
        /// class with the specified arguments.
        /// </summary>
        /// <param name="editor"><see cref="MitaVo.DebugCodeEdit"/> object where
        /// the <paramref name="command"/> has been executed.</param>
        /// <param name="command"><see cref="DebugEditCommand"/> value.</param>
        public DebugEditCommandExecutedEventArgs(
            DebugCodeEdit editor,
            DebugEditCommand command)
        {
            // The editor is stored as given and is not checked for null, which is why the property
            // is declared nullable.
            DebugEdit = editor;
            // Both properties keep public setters, so a handler may replace the editor or the
            // command after the event is raised.
            Command = command;
        }

        /// <summary>
        /// Gets or sets source <see cref="MitaVo.DebugCodeEdit"/>.
        /// </summary>
        public DebugCodeEdit? DebugEdit { get; set; }

        /// <summary>
        /// Gets or sets a value of <see cref="DebugEditCommand"/> that has been executed.
        /// </summary>
        public DebugEditCommand Command { get; set; }
    }
}

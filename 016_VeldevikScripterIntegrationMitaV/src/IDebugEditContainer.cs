using System;
using System.Collections.Generic;
using Veldevik.Editor;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// Specifies methods which allow to control editors which are shown at form.
    /// </summary>
    /// <remarks>
    /// Usually, this interface is implemented by a container that holds several
    /// debug editors, each one responsible for source code file.
    /// On the other side, this interface is used be <see cref="DebuggerUIController"/>,
    /// which invokes methods described at this interface to
    /// manage editors.
    /// </remarks>
    public interface IDebugEditContainer
    {
        /// <summary>
        /// Occurs when editor was requested.
        /// </summary>
        event EventHandler<DebugEditRequestedEventArgs> EditorRequested;

        /// <summary>
        /// Occurs when command was run against editor.
        /// </summary>
        event EventHandler<DebugEditCommandExecutedEventArgs> CommandExecuted;

        /// <summary>
        /// Gets editors which were opened.
        /// </summary>
        IReadOnlyCollection<DebugCodeEdit> Editors { get; }

        /// <summary>
        /// Get active editor.
        /// </summary>
        DebugCodeEdit ActiveEditor { get; }

        /// <summary>
        /// Gets or sets debugger that is associated with editors. 
        /// </summary>
        Scripter.Debugger.IScriptDebuggerBase? Debugger { get; set; }

        /// <summary>
        /// Gets editor associated with file or null if no
        /// editor is opened for that file.
        /// </summary>
        DebugCodeEdit? TryGetEditorByFileName(string? fileName);

        /// <summary>
        /// Tries to activate editor, associated with specific file.
        /// </summary>
        /// <param name="fileName">The name of the file to access editor.</param>
        public DebugCodeEdit? TryActivateEditor(string fileName);

        /// <summary>
        /// Closes editor which is associated with the file.
        /// </summary>
        /// <param name="fileName">The name of the file which is opened in the editor.</param>
        public void CloseFile(string fileName);
    }
}

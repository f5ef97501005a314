// WPF flavour of 057's IDebugEditContainer (same members, namespace Veldevik.Scripter.Integration.Wpf).
/*
 * Defines the registry of debug editors that the UI controller relies on. It offers lookup by file
 * name without opening, lookup that opens a file on demand, the active editor, the list of all
 * editors, and closing a file. It also holds the debugger handed to each editor it creates, and
 * raises CommandExecuted, which the controller handles for go-to-definition and the find commands.
 * Lookups are made from debugger event handlers, so the controller requires implementations to be
 * thread-safe.
 */
using System;
using System.Collections.Generic;

using Veldevik.Common;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Interface that represents a container for <see cref="IDebugEdit" /> instances.
    /// Provides a way to access currently active or any opened editor in
    /// <see cref="IDebugEdit" />. Also provides a way to activate or open new editors.
    /// </summary>
    public interface IDebugEditContainer
    {
        /// <summary>
        /// Occurs when an editor is requested.
        /// </summary>
        event EventHandler<DebugEditRequestedEventArgs> EditorRequested;

        /// <summary>
        /// Raised when editor is about to handle one of
        /// <see cref="DebugEditCommand" /> commands.
        /// </summary>
        event EventHandler<DebugEditCommandExecutedEventArgs> CommandExecuted;

        /// <summary>
        /// Gets collection of all editors that currently exist within
        /// the container (used for <see cref="IDebugger.Breakpoints" />
        /// synchronization when new <see cref="IDebugger" /> object is set).
        /// </summary>
        IReadOnlyCollection<IDebugEdit> Editors { get; }

        /// <summary>
        /// Gets currently activated editor instance
        /// (<c>null</c> if container is empty).
        /// </summary>
        IDebugEdit ActiveEditor { get; }

        /// <summary>
        /// Gets/sets <see cref="IScriptDebugger" /> object that must 
        /// be assigned to all editors that this container created.
        /// </summary>
        IScriptDebuggerBase Debugger
        {
            // The controller never sets this. The container itself passes the debugger on to the
            // editors it creates, so their breakpoints follow the same debugger.
            get;
            set;
        }

        /// <summary>
        /// Gets editor instance that currently loads the file with a given name.
        /// </summary>
        /// <param name="fileName">Name of the file to find the editor for.</param>
        /// <returns><see cref="IDebugEdit" /> object that represents the editor for
        /// the specified file and null if editor is not found.</returns>
        /// <remarks>
        /// File name comparison is implementation specific. For example, on file systems
        /// with case sensitivity file names might be case-insensitive.
        /// </remarks>
        IDebugEdit TryGetEditorByFileName(string fileName);

        /// <summary>
        /// Gets editor that currently loads the file with given name. If there is no
        /// editors loaded with given name, creates a new editor and loads the file.
        /// </summary>
        /// <param name="fileName">Name of the file to find the editor for.</param>
        /// <returns><see cref="IDebugEdit" /> object that represents the editor for
        /// the specified file and null if editor is not found and new editor can not
        /// be activated.</returns>
        /// <remarks>
        /// File name comparison is implementation specific. For example, on file systems
        /// with case sensitivity file names might be case-insensitive.
        /// </remarks>
        IDebugEdit TryActivateEditor(string fileName);

        /// <summary>
        /// Closes or clears the editor that is currently loaded with given file name.
        /// </summary>
        /// <param name="fileName">Name of the file to close.</param>
        void CloseFile(string fileName);
    }
}

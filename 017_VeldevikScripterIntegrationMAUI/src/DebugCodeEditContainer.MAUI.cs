using System.IO;

using Veldevik.Maui;
using static Veldevik.Maui.SimpleToolBarView;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Integration.MitaVo;
using MitaVo;

using static Veldevik.Maui.SimpleTabControlView;

namespace Veldevik.Scripter.Integration.MAUI
{
    /// <summary>
    /// Represents container that is used during source code debugging.
    /// </summary>
    public class DebugCodeEditContainer : IDebugEditContainer
    {
        private readonly List<DebugCodeEdit> editors = new();

        /// <summary>
        /// File names match regardless of case, so "Main.js" and "MAIN.JS" share one editor entry
        /// and one tab.
        /// </summary>
        private readonly Dictionary<string, DebugCodeEditView> editorsByFileNames = new(
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A tab page is created only when a file is first activated, so an open editor can exist
        /// here without a page.
        /// </summary>
        private readonly Dictionary<DebugCodeEditView, TabControlItem> pagesByEditors = new();

        private readonly SimpleTabControlView controlView;

        private IScriptDebuggerBase? debugger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugCodeEditContainer"/> class.
        /// </summary>
        /// <param name="controlView">
        /// The <see cref="SimpleTabControlView"/> instance to use.
        /// </param>
        public DebugCodeEditContainer(SimpleTabControlView controlView)
        {
            this.controlView = controlView;
        }

        /// <inheritdoc/>
        public event EventHandler<DebugEditRequestedEventArgs>? EditorRequested;

        /// <inheritdoc/>
        public event EventHandler<DebugEditCommandExecutedEventArgs>? CommandExecuted;

        /// <inheritdoc/>
        public IReadOnlyCollection<DebugCodeEdit> Editors => editors;

        /// <inheritdoc/>
        public IReadOnlyCollection<DebugCodeEditView> Views => pagesByEditors.Keys;

        /// <inheritdoc/>
        public IScriptDebuggerBase? Debugger
        {
            get => debugger;
            set
            {
                // Assigning the same debugger again skips pushing it to the editors.
                if (debugger == value)
                    return;
                var old = debugger;
                debugger = value;
                OnDebuggerChanged(old);
            }
        }

        /// <summary>
        /// Gets the first or <c>null</c> of the first container item in <see cref="Views"/>.
        /// </summary>
        /// <returns>
        /// The first or <c>null</c> of the first container item in <see cref="Views"/>.
        /// </returns>
        public DebugCodeEditView? FirstOrDefault()
        {
            return Views.FirstOrDefault();
        }

        /// <inheritdoc/>
        public DebugCodeEditView? ActiveEditorView
        {
            get
            {
                return GetContainer(ActiveEditor);
            }
        }

        /// <inheritdoc/>
        public DebugCodeEdit? ActiveEditor
        {
            get
            {
                // This is null when no tab is selected or when the selected page is not a
                // DebugCodeEditView.
                return controlView.SelectedTab?.Page is not DebugCodeEditView container ?
                    null : container.Editor;
            }
        }

        /// <inheritdoc/>
        public DebugCodeEditView? GetContainer(DebugCodeEdit editor)
        {
            return ControlView.GetContainer(editor) as DebugCodeEditView;
        }

        /// <summary>
        /// Attempts to activate an editor based on the specified file name from those currenlty opened.
        /// </summary>
        /// <param name="fileName">The name of the file for which to search for an editor.</param>
        /// <returns>
        /// The <see cref="DebugCodeEdit"/> instance if the file was found; otherwise,
        /// <c>null</c>.
        /// </returns>
        public DebugCodeEdit? TryActivateEditor(string fileName)
        {
            DebugCodeEdit? editor = TryGetEditorByFileName(fileName);
            DebugCodeEditView? view = GetContainer(editor!);
            // When the file has no view, no tab is added or selected.
            if (view is null)
                return null;

#pragma warning disable IDE0045
            // The page is created once per view and reused on every later activation of the same
            // file.
            if (!pagesByEditors.TryGetValue(view, out var page))
            {
                page = AddPage(view);
                pagesByEditors.Add(view, page);
            }
#pragma warning restore IDE0045

            controlView.SelectedTab = page;
            return editor;
        }

        /// <summary>
        /// Attempts to retrieve an editor based on the specified file name from those currenlty opened.
        /// </summary>
        /// <param name="fileName">The name of the file for which to search for an editor.</param>
        /// <returns>
        /// The <see cref="DebugCodeEdit"/> instance if the file was found; otherwise,
        /// <c>null</c>.
        /// </returns>
        public DebugCodeEdit? TryGetEditorByFileName(string? fileName)
        {
            // A null name returns null without raising EditorRequested.
            if (fileName is null)
                return null;
            if (!IsEditorOpen(fileName, out var editor))
            {
                editor = TryRequestEdit(fileName);
                if (editor is null)
                    return null;
                // A newly opened editor takes the current debugger, so files opened after Debugger
                // is set still get it.
                editor.Debugger = debugger;
                editor!.ModifiedChanged += Editor_ModifiedChanged;
                editor.GotoDefinition += Editor_GotoDefinition;
                editor.FindAllReferences += Editor_FindAllReferences;
                editor.FindAllImplementations += Editor_FindAllImplementations;

                var container = GetContainer(editor);
                if (container is null)
                    return null;

                // Add throws on a duplicate key, but this point is reached only when IsEditorOpen
                // found no entry for the name.
                editorsByFileNames.Add(fileName, container);
                editors.Add(editor);
            }

            return editor;
        }

        /// <summary>
        /// Closes the editor associated with the file if an editor is open this time.
        /// </summary>
        /// <param name="fileName">The name of the file to check for an open editor.</param>
        public void CloseFile(string fileName)
        {
            if (!IsEditorOpen(fileName, out var editor))
                return;
            var control = GetContainer(editor!);

            if (control is null || editor is null)
                return;

            // The page can be missing when the file was opened through TryGetEditorByFileName but
            // never activated.
            pagesByEditors.TryGetValue(control, out var page);

            if (page != null)
                controlView.RemoveTab(page);

            // The debugger is detached before the editor is dropped from the collections.
            editor.Debugger = null;
            editor.ModifiedChanged -= Editor_ModifiedChanged;
            editor.GotoDefinition -= Editor_GotoDefinition;
            editor.FindAllReferences -= Editor_FindAllReferences;
            editor.FindAllImplementations -= Editor_FindAllImplementations;

            pagesByEditors.Remove(control);
            editorsByFileNames.Remove(fileName);
            editors.Remove(editor);
        }

        /// <summary>
        /// Gets the page title used for <paramref name="editor"/>.
        /// </summary>
        /// <param name="editor">The source code editor.</param>
        /// <returns>
        /// The page title used for <paramref name="editor"/>.
        /// </returns>
        protected virtual string GetPageTitle(DebugCodeEditView editor)
        {
            // For example, a modified editor for "scripts/main.js" gets the title "main.js*", and
            // an unmodified one gets "main.js".
            return Path.GetFileName(editor.Editor.FileName) +
                (editor.Editor.Modified ? "*" : string.Empty);
        }

        /// <summary>
        /// This method is called when the value of the <see cref="Debugger"/> property is changed.
        /// </summary>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase? oldValue)
        {
            // The new debugger is pushed to every open editor. The old value is not used here.
            foreach (DebugCodeEdit editor in Editors)
                editor.Debugger = Debugger;
        }

        private bool IsEditorOpen(
            string fileName,
            out DebugCodeEdit? editor)
        {
            if (fileName is null)
            {
                editor = null;
                return false;
            }

            if (editorsByFileNames.TryGetValue(
                fileName,
                out var container))
            {
                editor = container.Editor;
                return true;
            }

            editor = null;
            return false;
        }

        private void Editor_ModifiedChanged(object? sender, EventArgs e)
        {
            // Only a DebugCodeEdit sender with a view can update a tab title. Other senders are ignored.
            if (sender is not DebugCodeEdit editor)
                return;
            var item = GetContainer(editor);
            if (item is null || !pagesByEditors.TryGetValue(item, out var tab))
                return;
            var page = tab as IToolBarItem;
            if (page is not null)
                page.Text = GetPageTitle(item);
        }

        private void Editor_FindAllReferences(object? sender, EventArgs e)
        {
            var editor = sender as DebugCodeEdit;
            OnCommandExecuted(editor, DebugEditCommand.FindReferences);
        }

        private void Editor_FindAllImplementations(object? sender, EventArgs e)
        {
            var editor = sender as DebugCodeEdit;
            OnCommandExecuted(editor, DebugEditCommand.FindImplementations);
        }

        private void Editor_GotoDefinition(object? sender, EventArgs e)
        {
            var editor = sender as DebugCodeEdit;
            OnCommandExecuted(editor, DebugEditCommand.GotoDefinition);
        }

        private void OnCommandExecuted(
            DebugCodeEdit? editor,
            DebugEditCommand command)
        {
            if (editor is null)
                return;
            CommandExecuted?.Invoke(editor, new DebugEditCommandExecutedEventArgs(
                editor,
                command));
        }

        private DebugCodeEdit? TryRequestEdit(string fileName)
        {
            // Without an EditorRequested subscriber no editor can be created, so an unopened file
            // yields null.
            if (EditorRequested is null || fileName is null)
                return null;
            // Invalid paths are rejected before any handler is asked for an editor.
            if (!Veldevik.Common.PathUtilities.IsPathValid(fileName))
                return null;
            var args = new DebugEditRequestedEventArgs(fileName);
            EditorRequested.Invoke(this, args);
            // The handler supplies the editor through args.DebugEdit, and the result stays null if
            // it sets nothing.
            return args.DebugEdit;
        }

        private TabControlItem AddPage(DebugCodeEditView editor)
        {
            // The factory returns the same view instance that keys pagesByEditors, so title
            // updates can find this page again.
            return controlView.Add(
                GetPageTitle(editor),
                () =>
                {
                    return editor;
                },
                null,
                null);
        }
    }
}

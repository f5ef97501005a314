/*
 * Keeps a set of debug code editors, looked up by file name, and shows them as pages of a tab
 * control. Editors are not built here: TryGetEditorByFileName raises EditorRequested, and the
 * handler supplies the editor. A new editor is then registered, given the current debugger, and
 * wired so its navigation commands are re-raised as CommandExecuted. A tab page is added only when
 * TryActivateEditor first shows an editor, so a registered editor may have no page. CloseFile
 * undoes all of this, and setting Debugger pushes the new value to every registered editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Veldevik.Common;
using Veldevik.Scripter.Debugger;
using MitaVo;

namespace Veldevik.Scripter.Integration.MitaVo
{
    public class DebugCodeEditContainer : IDebugEditContainer
    {
        private readonly TabControl tabControl;
        private IScriptDebuggerBase debugger;
        private readonly List<DebugCodeEdit> editors = [];
        /// <summary>
        /// File names are matched ignoring case, so "Main.vs" and "main.vs" resolve to the same
        /// editor.
        /// </summary>
        private readonly Dictionary<string, DebugCodeEdit> editorsByFileNames = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds only editors that have been activated; an editor missing here has no tab page yet.
        /// </summary>
        private readonly Dictionary<DebugCodeEdit, TabPage> pagesByEditors = [];

        public DebugCodeEditContainer(TabControl tabControl)
        {
            this.tabControl = tabControl;
        }

        public event EventHandler<DebugEditRequestedEventArgs>? EditorRequested;

        public event EventHandler<DebugEditCommandExecutedEventArgs>? CommandExecuted;

        public IReadOnlyCollection<DebugCodeEdit> Editors => editors;

        public IScriptDebuggerBase? Debugger
        {
            get => debugger;
            set
            {
                // Assigning the same reference again does nothing, so OnDebuggerChanged runs only
                // on a real change.
                if (debugger == value)
                    return;
                var oldValue = debugger;
                debugger = value;
                OnDebuggerChanged(oldValue);
            }
        }

        /// <summary>
        /// Reads back the Tag set in CreatePage; null when no page is selected or the tag is not an
        /// editor.
        /// </summary>
        public DebugCodeEdit? ActiveEditor => tabControl.SelectedPage?.Tag as DebugCodeEdit;

        public DebugCodeEdit? TryActivateEditor(string? fileName)
        {
            var editor = TryGetEditorByFileName(fileName);
            if (editor is null)
                return null;
            // ModifiedChanged is hooked only once a page exists, because its handler indexes
            // pagesByEditors and would throw for an editor without a page.
            if (!pagesByEditors.TryGetValue(editor, out var page))
            {
                page = CreatePage(editor);
                tabControl.Pages.Add(page);
                pagesByEditors.Add(editor, page);
                editor.ModifiedChanged += Editor_ModifiedChanged;
            }

            tabControl.SelectedPage = page;
            return editor;
        }

        public DebugCodeEdit? TryGetEditorByFileName(string? fileName)
        {
            if (fileName is null)
                return null;
            // An editor that is already registered is returned without raising EditorRequested
            // again.
            if (!IsEditorOpen(fileName, out var editor))
            {
                editor = TryRequestEdit(fileName);
                if (editor is null)
                    return null;

                // A new editor gets the current debugger so it matches the editors already open.
                editor.Debugger = debugger;
                editor.GotoDefinition += Editor_GotoDefinition;
                editor.FindAllReferences += Editor_FindAllReferences;
                editor.FindAllImplementations += Editor_FindAllImplementations;

                // Nothing is stored when the request returns null, so a later call for the same
                // file asks the handler again.
                editorsByFileNames.Add(fileName, editor);
                editors.Add(editor);
            }

            return editor;
        }

        public void CloseFile(string fileName)
        {
            // A null or unknown file name makes closing a no-op.
            if (!IsEditorOpen(fileName, out var editor))
                return;
            if (editor is null)
                return;
            if (pagesByEditors.TryGetValue(editor, out var page))
                tabControl.Pages.Remove(page);
            // The debugger and all four handlers are detached so the container stops reacting to
            // the closed editor.
            editor.Debugger = null;
            editor.ModifiedChanged -= Editor_ModifiedChanged;
            editor.GotoDefinition -= Editor_GotoDefinition;
            editor.FindAllReferences -= Editor_FindAllReferences;
            editor.FindAllImplementations -= Editor_FindAllImplementations;
            pagesByEditors.Remove(editor);
            editorsByFileNames.Remove(fileName);
            editors.Remove(editor);
        }

        protected virtual string GetPageTitle(DebugCodeEdit editor)
        {
            // For example, a modified editor for "src\Main.vs" gets the title "Main.vs*".
            return Path.GetFileName(editor.FileName)
                + (editor.Modified ? "*" : string.Empty);
        }

        /// <remarks>
        /// Sets <see cref="DebugCodeEdit.Debugger"/> of all editors.
        /// </remarks>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase? oldValue)
        {
            foreach (var editor in Editors)
            {
                editor.Debugger = Debugger;
            }
        }

        private bool IsEditorOpen(string? fileName, out DebugCodeEdit? editor)
        {
            if (fileName is null)
            {
                editor = null;
                return false;
            }

            return editorsByFileNames.TryGetValue(fileName, out editor);
        }

        private void Editor_ModifiedChanged(object? sender, EventArgs e)
        {
            var editor = (DebugCodeEdit)sender!;
            // The indexer throws if the editor has no page, which cannot happen because this
            // handler is attached only after the page is added.
            var page = pagesByEditors[editor];
            page.Text = GetPageTitle(editor);
        }

        private void Editor_FindAllReferences(object? sender, EventArgs e)
        {
            var editor = (DebugCodeEdit)sender!;
            OnCommandExecuted(editor, DebugEditCommand.FindReferences);
        }

        private void Editor_FindAllImplementations(object? sender, EventArgs e)
        {
            var editor = (DebugCodeEdit)sender!;
            OnCommandExecuted(editor, DebugEditCommand.FindImplementations);
        }

        private void Editor_GotoDefinition(object? sender, EventArgs e)
        {
            var editor = (DebugCodeEdit)sender!;
            OnCommandExecuted(editor, DebugEditCommand.GotoDefinition);
        }

        private void OnCommandExecuted(DebugCodeEdit? editor, DebugEditCommand command)
        {
            // The editor, not the container, is passed as the event sender.
            CommandExecuted?.Invoke(editor, new DebugEditCommandExecutedEventArgs(editor, command));
        }

        private DebugCodeEdit? TryRequestEdit(string fileName)
        {
            // With no handler attached, no editor can be obtained and the lookup returns null.
            if (EditorRequested is null)
                return null;
            if (fileName is null)
                return null;
            // Invalid paths are rejected before any handler sees them.
            if (!PathUtilities.IsPathValid(fileName))
                return null;
            DebugEditRequestedEventArgs e = new(fileName);
            EditorRequested(this, e);
            // The result is whatever the handler placed in DebugEdit, possibly null.
            return e.DebugEdit;
        }

        private TabPage CreatePage(DebugCodeEdit editor)
        {
            var page = new TabPage(GetPageTitle(editor));
            page.Controls.Add(editor);
            // The Tag lets ActiveEditor recover the editor from the selected page.
            page.Tag = editor;
            return page;
        }
    }
}

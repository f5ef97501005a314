/*
 * Keeps one script editor per file name, gets new ones from the EditorRequested event, and shows
 * them as pages of the supplied TabControl. TryActivateEditor looks up or requests the editor
 * through TryGetEditorByFileName, creates its page only the first time, and selects it. CloseFile
 * removes the page and the lookup entries. Three collections hold the shared state and must stay
 * in step: the ordered editor list, a file-name map that ignores case, and an editor-to-page map.
 * Editor navigation events come out as CommandExecuted, and each new debugger is passed to every
 * open editor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Veldevik.Common;
using Veldevik.Editor.Common;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Integration
{
    public class DebugEditRequestedEventArgs : EventArgs
    {
        public DebugEditRequestedEventArgs(string fileName)
        {
            FileName = fileName;
        }
        
        public string FileName { get; }
        
        /// <summary>
        /// Set by an EditorRequested handler; if it stays null, no editor is created and the lookup
        /// returns null.
        /// </summary>
        public IDebugEdit DebugEdit { get; set; }
    }

    public class DebugEditCommandExecutedEventArgs : EventArgs
    {
        public DebugEditCommandExecutedEventArgs(IDebugEdit editor, DebugEditCommand command)
        {
            DebugEdit = editor;
            Command = command;
        }
        
        public IDebugEdit DebugEdit { get; set; }
        
        public DebugEditCommand Command { get; set; }
    }

    public class DebugCodeEditContainer : IDebugEditContainer
    {
        private readonly TabControl tabControl;
        
        private readonly List<IDebugEdit> editors = new List<IDebugEdit>();
        
        /// <summary>
        /// Keys ignore case, so "Main.cs" and "main.cs" resolve to the same editor.
        /// </summary>
        private readonly Dictionary<string, IDebugEdit> editorsByFileNames =
            new Dictionary<string, IDebugEdit>(StringComparer.OrdinalIgnoreCase);
        
        /// <summary>
        /// An editor can be registered without a page: TryGetEditorByFileName only registers it,
        /// and only TryActivateEditor adds its tab.
        /// </summary>
        private readonly Dictionary<IDebugEdit, TabPage> pagesByEditors = new Dictionary<IDebugEdit, TabPage>();
        
        private IScriptDebuggerBase debugger;
    
        public DebugCodeEditContainer(TabControl tabControl)
        {
            this.tabControl = tabControl;
        }
        
        public event EventHandler<DebugEditRequestedEventArgs> EditorRequested;

        public event EventHandler<DebugEditCommandExecutedEventArgs> CommandExecuted;

        public IReadOnlyCollection<IDebugEdit> Editors => editors;

        public IScriptDebuggerBase Debugger
        {
            get => debugger;
            set
            {
                if (debugger == value)
                {
                    return;
                }

                var oldValue = debugger;
                debugger = value;
                OnDebuggerChanged(oldValue);
            }
        }

        /// <summary>
        /// Reads the editor from the selected page's Tag, so a page not built by CreatePage gives
        /// null.
        /// </summary>
        public IDebugEdit ActiveEditor => tabControl.SelectedTab?.Tag as IDebugEdit;

        public IDebugEdit TryActivateEditor(string fileName)
        {
            var editor = TryGetEditorByFileName(fileName);
            if (editor is null)
            {
                return null;
            }

            // Reuses an existing page, so activating an open file twice does not add a second tab.
            if (!pagesByEditors.TryGetValue(editor, out var page))
            {
                page = CreatePage(editor);
                tabControl.TabPages.Add(page);
                pagesByEditors.Add(editor, page);
            }

            tabControl.SelectedTab = page;
            return editor;
        }

        public IDebugEdit TryGetEditorByFileName(string fileName)
        {
            if (!IsEditorOpen(fileName, out var editor))
            {
                editor = TryRequestEdit(fileName);
                if (editor is null)
                {
                    return null;
                }

                // Only a newly supplied editor gets the current debugger and event wiring, once,
                // before it is registered; already open editors skip this block.
                editor.Debugger = debugger;
                editor.ModifiedChanged += Editor_ModifiedChanged;
                editor.GotoDefinition += Editor_GotoDefinition;
                editor.FindAllReferences += Editor_FindAllReferences;
                editor.FindAllImplementations += Editor_FindAllImplementations;
                editorsByFileNames.Add(fileName, editor);
                editors.Add(editor);
            }

            return editor;
        }

        public void CloseFile(string fileName)
        {
            if (!IsEditorOpen(fileName, out var editor))
            {
                return;
            }

            if (pagesByEditors.TryGetValue(editor, out var page))
            {
                tabControl.TabPages.Remove(page);
            }
            
            // Detaches the debugger and unparents the control before the map entries are removed.
            editor.Debugger = null;
            editor.Parent = null;
            page?.Dispose();
            editor.ModifiedChanged -= Editor_ModifiedChanged;
            editor.GotoDefinition -= Editor_GotoDefinition;
            editor.FindAllReferences -= Editor_FindAllReferences;
            editor.FindAllImplementations -= Editor_FindAllImplementations;
            
            pagesByEditors.Remove(editor);
            editorsByFileNames.Remove(fileName);
            editors.Remove(editor);
        }

        protected virtual string GetPageTitle(IDebugEdit editor)
        {
            // Example: a modified editor for C:\Scripts\Main.cs gets the title "Main.cs*"; once
            // saved, it gets "Main.cs".
            return Path.GetFileName(editor.FileName) + (editor.Modified ? "*" : string.Empty);
        }
        
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase oldValue)
        {
            foreach (var editor in Editors)
            {
                editor.Debugger = Debugger;
            }
        }

        private bool IsEditorOpen(string fileName, out IDebugEdit editor)
        {
            return editorsByFileNames.TryGetValue(fileName, out editor);
        }

        /// <summary>
        /// Updates the page title only when the editor already has a page; an editor without a
        /// page is skipped.
        /// </summary>
        private void Editor_ModifiedChanged(object sender, EventArgs e)
        {
            var editor = (IDebugEdit)sender;
            if (pagesByEditors.TryGetValue(editor, out var page))
            {
                page.Text = GetPageTitle(editor);
            }
        }

        private void Editor_FindAllReferences(object sender, EventArgs e)
        {
            var editor = (IDebugEdit)sender;
            OnCommandExecuted(editor, DebugEditCommand.FindReferences);
        }

        private void Editor_FindAllImplementations(object sender, EventArgs e)
        {
            var editor = (IDebugEdit)sender;
            OnCommandExecuted(editor, DebugEditCommand.FindImplementations);
        }

        private void Editor_GotoDefinition(object sender, EventArgs e)
        {
            var editor = (IDebugEdit)sender;
            OnCommandExecuted(editor, DebugEditCommand.GotoDefinition);
        }
        
        private void OnCommandExecuted(IDebugEdit editor, DebugEditCommand command)
        {
            // The editor, not the container, is passed as the sender.
            CommandExecuted?.Invoke(editor, new DebugEditCommandExecutedEventArgs(editor, command));
        }

        private IDebugEdit TryRequestEdit(string fileName)
        {
            // With no subscriber there is no way to obtain an editor, so the file is treated as
            // not openable.
            if (EditorRequested is null)
            {
                return null;
            }

            var e = new DebugEditRequestedEventArgs(fileName);
            EditorRequested(this, e);
            return e.DebugEdit;
        }

        private TabPage CreatePage(IDebugEdit editor)
        {
            var result = new TabPage(GetPageTitle(editor));
            // The cast requires every supplied editor to also be a Control.
            result.Controls.Add((Control)editor);
            result.Tag = editor;
            editor.Dock = DockStyle.Fill;
            return result;
        }
    }
}

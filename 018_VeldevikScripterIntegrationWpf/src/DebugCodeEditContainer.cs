using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Integration.Wpf
{
	/// <param name="tabControl">Container control for editing files.</param>
	/// <remarks>Uses <paramref name="tabControl"/> to host the editor modules.</remarks>
	public class DebugCodeEditContainer : IDebugEditContainer
	{
		/// <summary>
		/// The editor list, the file-name map and the tab map must be updated together. File names
		/// are compared case-insensitively.
		/// </summary>
		private readonly TabControl tabControl;

		/// <summary>
		/// Gets the debugger object that this container is designed to work with.
		/// </summary>
		private IScriptDebuggerBase debugger;

		/// <summary>
		/// The list of editors hosted by this container.
		/// </summary>
		private readonly List<IDebugEdit> editors = new List<IDebugEdit>();

		/// <summary>
		/// The dictionary of editors hosted by this container with file names as keys.
		/// </summary>
		private readonly Dictionary<string, IDebugEdit> editorsByFileNames =
			new Dictionary<string, IDebugEdit>(StringComparer.OrdinalIgnoreCase);

		private readonly Dictionary<IDebugEdit, TabItem> pagesByEditors = new Dictionary<IDebugEdit, TabItem>();

		public DebugCodeEditContainer(TabControl tabControl)
		{
			this.tabControl = tabControl;
		}

		/// <summary>
		/// Occurs when backend requests an editor to display specific file.
		/// </summary>
		public event EventHandler<DebugEditRequestedEventArgs> EditorRequested;

		/// <summary>
		/// Occurs when editor commanded to perform operation declared by a command.
		/// </summary>
		/// <remarks>
		/// Used for Edit.GotoDefinition, Edit.FindReferences, Edit.FindImplementations commands.
		/// </remarks>
		public event EventHandler<DebugEditCommandExecutedEventArgs> CommandExecuted;

		public IReadOnlyCollection<IDebugEdit> Editors => this.editors;

		/// <inheritdoc />
		public IScriptDebuggerBase Debugger
		{
			get { return this.debugger; }
			// Only an actual change is pushed to the open editors, through OnDebuggerChanged.
			set
			{
				if (this.debugger == value)
					return;

				var oldDebugger = this.debugger;

				this.debugger = value;

				this.OnDebuggerChanged(oldDebugger);
			}
		}

		public IDebugEdit ActiveEditor => SelectedTab?.Tag as IDebugEdit;

		private TabItem SelectedTab
		{
			get { return tabControl.SelectedItem as TabItem; }
			set { tabControl.SelectedItem = value; }
		}

		/// <summary>
		/// Shows code editor for the specific file.
		/// </summary>
		/// <param name="fileName">The name and path to file.</param>
		/// <returns>Editor instance if it exists.</returns>
		public IDebugEdit TryActivateEditor(string fileName)
		{
			var editor = TryGetEditorByFileName(fileName);
			
			if (editor == null)
				return null;

			TabItem page;

			// activate editor
			if (!this.pagesByEditors.TryGetValue(editor, out page))
			{
				page = CreatePage(editor);

				tabControl.Items.Add(page);

				this.pagesByEditors.Add(editor, page);
			}

			// active tab will be updated:
			SelectedTab = page;

			return editor;
		}

		/// <summary>
		/// Gets an editor for the specific file without activation.
		/// </summary>
		/// <param name="fileName">The name and path to file.</param>
		/// <returns>Editor instance if it exists.</returns>
		public IDebugEdit TryGetEditorByFileName(string fileName)
		{
			IDebugEdit editor;

			if (!this.IsEditorOpen(fileName, out editor))
			{
				editor = this.TryRequestEdit(fileName);

				if (editor == null)
					return null;

				editor.Debugger = this.debugger;

				editor.ModifiedChanged += this.Editor_ModifiedChanged;
				editor.GotoDefinition += this.Editor_GotoDefinition;
				editor.FindAllReferences += this.Editor_FindAllReferences;
				editor.FindAllImplementations += this.Editor_FindAllImplementations;

				this.editorsByFileNames.Add(fileName, editor);

				this.editors.Add(editor);
			}

			return editor;
		}

		/// <summary>
		/// An unknown file is ignored. The editor is detached from the debugger and removed from
		/// all three collections.
		/// </summary>
		public void CloseFile(string fileName)
		{
			IDebugEdit editor;

			if (!this.IsEditorOpen(fileName, out editor))
			{
				return;
			}

			TabItem page;

			// close editor
			if (this.pagesByEditors.TryGetValue(editor, out page))
				tabControl.Items.Remove(page);

			editor.Debugger = null;

			editor.ModifiedChanged -= this.Editor_ModifiedChanged;
			editor.GotoDefinition -= this.Editor_GotoDefinition;
			editor.FindAllReferences -= this.Editor_FindAllReferences;
			editor.FindAllImplementations -= this.Editor_FindAllImplementations;

			this.pagesByEditors.Remove(editor);
			this.editorsByFileNames.Remove(fileName);
			this.editors.Remove(editor);
		}

		/// <summary>
		/// Returns a page title displayed if the editor is activated.
		/// </summary>
		/// <param name="editor">Editor instance.</param>
		/// <returns>Page title.</returns>
		protected virtual string GetPageTitle(IDebugEdit editor)
		{
			// If the file was changed display * at the end of name.
			return System.IO.Path.GetFileName(editor.FileName) + (editor.Modified ? "*" : string.Empty);
		}

		protected virtual void OnDebuggerChanged(IScriptDebuggerBase oldValue)
		{
			foreach (var editor in Editors)
			{
				editor.Debugger = this.Debugger;
			}
		}

		private bool IsEditorOpen(string fileName, out IDebugEdit editor)
		{
			return this.editorsByFileNames.TryGetValue(fileName, out editor);
		}

		private void Editor_ModifiedChanged(object sender, EventArgs e)
		{
			var editor = (IDebugEdit)sender;

			// Change page header, displays * on modified files
			TabItem page;

			if (this.pagesByEditors.TryGetValue(editor, out page))
				page.Header = this.GetPageTitle(editor);
		}

		private void Editor_FindAllReferences(object sender, EventArgs e)
		{
			var editor = (IDebugEdit) sender;

			OnCommandExecuted(editor, DebugEditCommand.FindReferences);
		}

		private void Editor_FindAllImplementations(object sender, EventArgs e)
		{
			var editor = (IDebugEdit) sender;

			OnCommandExecuted(editor, DebugEditCommand.FindImplementations);
		}

		private void Editor_GotoDefinition(object sender, EventArgs e)
		{
			var editor = (IDebugEdit) sender;

			OnCommandExecuted(editor, DebugEditCommand.GotoDefinition);
		}

		/// <summary>
		/// Invokes CommandExecuted event.
		/// </summary>
		private void OnCommandExecuted(IDebugEdit editor, DebugEditCommand command)
		{
			// The sender passed on is the editor, not this container.
			if (CommandExecuted != null)
			{
				CommandExecuted(editor, new DebugEditCommandExecutedEventArgs(editor, command));
			}
		}

		/// <summary>
		/// Requests UI module to create IDebugEdit instance for specific file.
		/// </summary>
		/// <param name="fileName">The name and path of the file to be displayed by the editor.</param>
		/// <returns>UI module should return IDebugEdit instance.</returns>
		/// <remarks>Actual creation of IDebugEdit instance should be done in subscriber of EditorRequested event.</remarks>
		private IDebugEdit TryRequestEdit(string fileName)
		{
			if (EditorRequested == null)
				return null;

			if (!PathUtilities.IsPathValid(fileName))
				return null;

			var args = new DebugEditRequestedEventArgs(fileName);

			// The handler runs synchronously and reports the created editor through
			// args.DebugEdit.
			EditorRequested(this, args);

			return args.DebugEdit;
		}

		private TabItem CreatePage(IDebugEdit editor)
		{
			var page = new TabItem();

			page.Header = this.GetPageTitle(editor);

			page.Content = editor;
			page.Tag = editor;

			return page;
		}
	}

}

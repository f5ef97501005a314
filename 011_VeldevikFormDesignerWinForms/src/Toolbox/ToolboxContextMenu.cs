/*
 * Builds and runs the toolbox's right-click menu, with commands to add, rename, move, cut, copy,
 * paste and delete tabs and tools, and to add types from assembly files. Each time the menu opens,
 * GetContextState reads the selected category, the selected tool and the clipboard.
 * HideItemsDependingOnContext then leaves visible only the commands that fit that state. Click
 * handlers forward to protected virtual On* methods so a subclass can replace single commands, and
 * those methods work through the IToolboxControl given to the constructor. Tools pass through the
 * clipboard under the ClipboardFormat name, which copying, pasting and the menu state all use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using Veldevik.Common;

#pragma warning disable CS0618 // Type or member is obsolete

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
	[ToolboxItem(false)]
	public class ToolboxContextMenu : UserControl
	{
		/// <summary>
		/// Copy writes and paste reads under this exact name; both must agree.
		/// </summary>
		private const string ClipboardFormat = "Veldevik.FormDesigner.WinForms.Toolbox.ToolboxItem";

		private ToolStripMenuItem addTabToolStripMenuItem;
		private ToolStripMenuItem renameTabToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem moveUpToolStripMenuItem;
		private ToolStripMenuItem moveDownToolStripMenuItem;
		private ToolStripMenuItem renameItemToolStripMenuItem;
		private ToolStripMenuItem addLibraryToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem cutToolStripMenuItem;
		private ToolStripMenuItem copyToolStripMenuItem;
		private ToolStripMenuItem pasteToolStripMenuItem;
		private ToolStripMenuItem deleteToolStripMenuItem;
		private System.ComponentModel.IContainer components;

		public ToolboxContextMenu(IToolboxControl toolboxControl)
		{
			ToolboxControl = toolboxControl;

			// Must run first, since scaling and captions touch the items it creates.
			InitializeComponent();

			DisplayScalingHelper.SetToolStripImageScaling(ContextMenu);

			// Replaces the designer's fixed captions with the StringConsts ones.
			LoadFromResource();
		}

		public void Localize()
		{
			// Reapplies the StringConsts captions, picking up whatever values they return now.
			LoadFromResource();
		}

		protected ContextMenuStrip ContextMenu { get; private set; }

		protected IToolboxControl ToolboxControl { get; private set; }

		public virtual void ShowContextMenu(Point screenLocation)
		{
			// Visibility is recomputed on every opening because selection and clipboard can change
			// between openings.
			HideItemsDependingOnContext(GetContextState());
			ContextMenu.Show(screenLocation);
		}

		protected static ToolboxItem TryGetItemDataFromClipboard()
		{
			// Null when the clipboard holds nothing in this format, which GetContextState treats
			// as an empty clipboard.
			return (ToolboxItem)Clipboard.GetData(ClipboardFormat);
		}

		/// <summary>
		/// Example: with only a category selected and an empty clipboard, Add Tab, Rename Tab, Move
		/// Up, Move Down, Delete and Add Library stay visible, while Cut, Copy, Rename Item and
		/// Paste are hidden; with None, only Add Tab remains. Separators are never touched.
		/// </summary>
		protected virtual void HideItemsDependingOnContext(ContextState state)
		{
			// Everything is reset first; otherwise items hidden at an earlier opening would stay
			// hidden.
			ShowAllItems();

			// Rename Tab is offered only when a category is selected and no tool in it is.
			if (state.HasFlag(ContextState.ItemSelected) || !state.HasFlag(ContextState.TabSelected))
			{
				HideItems(new[] { renameTabToolStripMenuItem });
			}

			if (!state.HasFlag(ContextState.ItemSelected))
			{
				HideItems(new[] { copyToolStripMenuItem, cutToolStripMenuItem, renameItemToolStripMenuItem });
			}

			if (!state.HasFlag(ContextState.TabSelected) && !state.HasFlag(ContextState.ItemSelected))
			{
				HideItems(new[] { moveUpToolStripMenuItem, moveDownToolStripMenuItem, deleteToolStripMenuItem });
			}

			if (!state.HasFlag(ContextState.TabSelected))
			{
				HideItems(new[] { addLibraryToolStripMenuItem });
			}

			// Paste needs both an item on the clipboard and a target category.
			if (!state.HasFlag(ContextState.ItemInClipboard)
				|| !state.HasFlag(ContextState.TabSelected))
			{
				HideItems(new[] { pasteToolStripMenuItem });
			}
		}

		/// <summary>
		/// On any result but OK, returns false and leaves value untouched; on OK, value is replaced
		/// by the form's value. The form is disposed either way.
		/// </summary>
		protected virtual bool ShowAddOrRenameForm(string title, string prompt, ref string value)
		{
			using (var form = new AddOrRenameForm(title, prompt, value))
			{
				if (form.ShowDialog() != DialogResult.OK)
				{
					return false;
				}

				value = form.GetValue();
			}

			return true;
		}

		protected virtual void OnAddTab()
		{
			// A new tab starts under the placeholder name and gets its real name from the header's
			// in-place editor, which removes it if left unnamed.
			string tabName = ToolboxConsts.DummyCategory;

			// An existing placeholder is reused rather than adding a second one.
			if (!ToolboxControl.DoesCategoryExist(tabName))
			{
				ToolboxControl.AddCategory(tabName);
			}

			ToolboxControl.SelectedCategory = tabName;
			ToolboxControl.ScrollToCategory(tabName);
			// Order matters: select, scroll into view, then open the editor on the visible header.
			ToolboxControl.EditCategory(tabName);
		}

		protected virtual void OnRenameTab()
		{
			string categoryName = ToolboxControl.SelectedCategory;
			ToolboxControl.EditCategory(categoryName);
		}

		protected virtual void OnMoveUp()
		{
			MoveSelected(-1);
		}

		protected virtual void OnMoveDown()
		{
			MoveSelected(+1);
		}

		protected virtual void OnRenameItem()
		{
			ToolboxControl.EditItem();
		}

		protected virtual void OnAddLibrary()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = ".NET assembly files (*.dll)|*.dll|All files (*.*)|*.*";
				// Several files can be picked at once; each is added separately into the selected
				// category.
				dialog.Multiselect = true;

				if (dialog.ShowDialog() != DialogResult.OK)
					return;

				foreach (string assemblyFileName in dialog.FileNames)
				{
					AddAssembly(assemblyFileName, ToolboxControl.SelectedCategory);
				}
			}
		}

		/// <summary>
		/// The two failure stages are reported separately; the category is selected only when
		/// adding succeeded.
		/// </summary>
		protected virtual void AddAssembly(string assemblyFileName, string tabName)
		{
			Assembly assembly;

			try
			{
				assembly = Assembly.LoadFrom(assemblyFileName);
			}
			catch (Exception ex)
			{
				MessageBoxHandler.Show(string.Format("Unable to load assembly: {0}", ex.Message), StringConsts.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			try
			{
				ToolboxControl.AddItemsFromAssembly(tabName, assembly);
				ToolboxControl.SelectedCategory = tabName;
			}
			catch (Exception ex)
			{
				MessageBoxHandler.Show(string.Format("Unable to add toolbox items: {0}", ex.Message), StringConsts.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		protected virtual void OnCut()
		{
			CopySelectedItemToClipboard();
			// When no tool is selected, DeleteSelected would remove the whole category instead.
			DeleteSelected();
		}

		protected virtual void OnCopy()
		{
			CopySelectedItemToClipboard();
		}

		protected virtual void CopySelectedItemToClipboard()
		{
			Clipboard.SetData(ClipboardFormat, ToolboxControl.SelectedTool);
		}

		protected virtual void OnPaste()
		{
			ToolboxItem item = TryGetItemDataFromClipboard();
			string tabName = ToolboxControl.SelectedCategory;

			// A tool equal to one already in the category is rejected with a message, and nothing
			// is added.
			if (ToolboxControl.GetToolsFromCategory(tabName).Contains(item))
			{
				MessageBoxHandler.Show(string.Format("Item \"{0}\" already exists in \"{1}\"", item.DisplayName, tabName), "Toolbox", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Adds the tool, scrolls it into view, then selects it.
			ToolboxControl.AddItem(tabName, item);
			ToolboxControl.ScrollToItem(tabName, item);
			ToolboxControl.SetSelectedItem(tabName, item);
		}

		protected virtual void OnDelete()
		{
			DeleteSelected();
		}

		protected virtual void DeleteSelected()
		{
			var tabName = ToolboxControl.SelectedCategory;
			if (tabName == null)
				return;

			var toolboxItem = ToolboxControl.SelectedTool;
			if (toolboxItem != null)
			{
				ToolboxControl.RemoveItem(tabName, toolboxItem);
			}
			else
			{
				// With no tool selected, the selected category itself is deleted.
				ToolboxControl.RemoveCategory(tabName);
			}
		}

		private void ShowAllItems()
		{
			// Only menu items are toggled; separators keep their visibility.
			foreach (object item in ContextMenu.Items)
			{
				if (item is ToolStripMenuItem)
					((ToolStripMenuItem)item).Visible = true;
			}
		}

		private void HideItems(IEnumerable<ToolStripMenuItem> items)
		{
			foreach (ToolStripMenuItem item in items)
			{
				item.Visible = false;
			}
		}

		/// <summary>
		/// Designer-style setup; the AddRange order fixes the menu order, and the Text values here
		/// are overwritten by LoadFromResource.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renameTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.moveUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.moveDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renameItemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addLibraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// ContextMenu
			// 
			this.ContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addTabToolStripMenuItem,
            this.renameTabToolStripMenuItem,
            this.toolStripSeparator1,
            this.moveUpToolStripMenuItem,
            this.moveDownToolStripMenuItem,
            this.renameItemToolStripMenuItem,
            this.addLibraryToolStripMenuItem,
            this.toolStripSeparator2,
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.deleteToolStripMenuItem});
			this.ContextMenu.Name = "ContextMenu";
			this.ContextMenu.Size = new System.Drawing.Size(154, 280);
			// 
			// addTabToolStripMenuItem
			// 
			this.addTabToolStripMenuItem.Name = "addTabToolStripMenuItem";
			this.addTabToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this.addTabToolStripMenuItem.Text = "Add Tab";
			this.addTabToolStripMenuItem.Click +=
                new System.EventHandler(this.AddTabToolStripMenuItem_Click);

            // 
            // renameTabToolStripMenuItem
            // 
            this.renameTabToolStripMenuItem.Name = "renameTabToolStripMenuItem";
			this.renameTabToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this.renameTabToolStripMenuItem.Text = "Rename Tab...";
			this.renameTabToolStripMenuItem.Click +=
                new System.EventHandler(this.RenameTabToolStripMenuItem_Click);

            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(150, 6);
			// 
			// moveUpToolStripMenuItem
			// 
			this.moveUpToolStripMenuItem.Name = "moveUpToolStripMenuItem";
			this.moveUpToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this.moveUpToolStripMenuItem.Text = "Move Up";
			this.moveUpToolStripMenuItem.Click += new System.EventHandler(this.MoveUpToolStripMenuItem_Click);
			// 
			// moveDownToolStripMenuItem
			// 
			this.moveDownToolStripMenuItem.Name = "moveDownToolStripMenuItem";
			this.moveDownToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this.moveDownToolStripMenuItem.Text = "Move Down";
			this.moveDownToolStripMenuItem.Click +=
                new System.EventHandler(this.MoveDownToolStripMenuItem_Click);

            // 
            // renameItemToolStripMenuItem
            // 
            this.renameItemToolStripMenuItem.Name = "renameItemToolStripMenuItem";
			this.renameItemToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this.renameItemToolStripMenuItem.Text = "Rename Item...";
			this.renameItemToolStripMenuItem.Click +=
                new System.EventHandler(this.RenameItemToolStripMenuItem_Click);

            // 
            // addLibraryToolStripMenuItem
            // 
            this.addLibraryToolStripMenuItem.Name = "addLibraryToolStripMenuItem";
			this.addLibraryToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this.addLibraryToolStripMenuItem.Text = "Add Library...";
			this.addLibraryToolStripMenuItem.Click +=
                new System.EventHandler(this.AddLibraryToolStripMenuItem_Click);

            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(150, 6);
			// 
			// cutToolStripMenuItem
			// 
			this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
			this.cutToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this.cutToolStripMenuItem.Text = "Cut";
			this.cutToolStripMenuItem.Click +=
                new System.EventHandler(this.CutToolStripMenuItem_Click);

            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this.copyToolStripMenuItem.Text = "Copy";
			this.copyToolStripMenuItem.Click +=
                new System.EventHandler(this.CopyToolStripMenuItem_Click);

            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			this.pasteToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this.pasteToolStripMenuItem.Text = "Paste";
			this.pasteToolStripMenuItem.Click +=
                new System.EventHandler(this.PasteToolStripMenuItem_Click);

            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
			this.deleteToolStripMenuItem.Text = "Delete";
			this.deleteToolStripMenuItem.Click +=
                new System.EventHandler(this.DeleteToolStripMenuItem_Click);

            // 
            // ToolboxContextMenu
            // 
            this.Name = "ToolboxContextMenu";
			this.ContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private ContextState GetContextState()
		{
			ContextState state = ContextState.None;

			if (ToolboxControl.SelectedCategory != null)
			{
				state |= ContextState.TabSelected;
			}

			if (ToolboxControl.SelectedTool != null)
			{
				state |= ContextState.ItemSelected;
			}

			// The clipboard is read anew each time the menu opens.
			if (TryGetItemDataFromClipboard() != null)
			{
				state |= ContextState.ItemInClipboard;
			}

			return state;
		}

		private void AddTabToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnAddTab();
		}

		private void RenameTabToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnRenameTab();
		}

		private void MoveUpToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnMoveUp();
		}

		/// <summary>
		/// Offset -1 moves up and +1 moves down; the selected tool moves within its category, or
		/// the category itself moves when no tool is selected.
		/// </summary>
		private void MoveSelected(int positionDifference)
		{
			var categoryName = ToolboxControl.SelectedCategory;
			if (categoryName == null)
				return;

			var toolboxItem = ToolboxControl.SelectedTool;
			if (toolboxItem != null)
			{
				ToolboxControl.MoveItem(categoryName, toolboxItem, positionDifference);
			}
			else
			{
				ToolboxControl.MoveCategory(categoryName, positionDifference);
			}
		}

		private void MoveDownToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnMoveDown();
		}

		private void RenameItemToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnRenameItem();
		}

		private void AddLibraryToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnAddLibrary();
		}

		private void CutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnCut();
		}

		private void CopyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnCopy();
		}

		private void PasteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnPaste();
		}

		private void DeleteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OnDelete();
		}

		private void LoadFromResource()
		{
			addTabToolStripMenuItem.Text = StringConsts.MenuAddTabCaption;
			renameTabToolStripMenuItem.Text = StringConsts.MenuRenameTabCaption;
			cutToolStripMenuItem.Text = StringConsts.MenuCutCaption;
			copyToolStripMenuItem.Text = StringConsts.MenuCopyCaption;
			pasteToolStripMenuItem.Text = StringConsts.MenuPasteCaption;
			deleteToolStripMenuItem.Text = StringConsts.MenuDeleteCaption;
			moveUpToolStripMenuItem.Text = StringConsts.MenuMoveUpCaption;
			moveDownToolStripMenuItem.Text = StringConsts.MenuMoveDownCaption;
			renameItemToolStripMenuItem.Text = StringConsts.MenuRenameItemCaption;
			addLibraryToolStripMenuItem.Text = StringConsts.MenuAddLibraryCaption;
		}

		/// <summary>
		/// Values are powers of two so states combine; a selected tab with a selected tool gives 3.
		/// </summary>
		[Flags]
		protected enum ContextState
		{
			None = 0,
			TabSelected = 1,
			ItemSelected = 2,
			ItemInClipboard = 4,
		}
	}
}

/*
 * Wraps a context menu strip for an OutlineControl and routes its items to two targets. Clipboard,
 * delete, properties and view-code items go through the designer's IFormDesignerCommands, each
 * guarded by its matching Can flag. Rename and the four move items call the outline control
 * directly. ShowContextMenu refreshes the enabled states and the display style check marks from
 * the outline before showing. Picking a display style writes the chosen enum value back to
 * OutlineControl.TypeNameDisplayStyle.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
	/// <summary>
	/// Provides context menus for <see cref="OutlineControl" />
	/// </summary>
	[ToolboxItem(false)]
	public class OutlineContextMenu : UserControl
	{
		public OutlineContextMenu(OutlineControl outlineControl)
		{
			// Must be set before InitializeComponent, which reads
			// OutlineControl.TypeNameDisplayStyle for the initial check marks; a null argument
			// fails there.
			this.OutlineControl = outlineControl;
			InitializeComponent();
			// Runs after InitializeComponent because ContextMenu is created there.
			DisplayScalingHelper.SetToolStripImageScaling(this.ContextMenu);
		}

		private ToolStripMenuItem miCut;
		private ToolStripMenuItem miCopy;
		private ToolStripMenuItem miPaste;
		private ToolStripMenuItem miDelete;
		private ToolStripMenuItem miProperties;
		private ToolStripMenuItem miRename;
		private ToolStripMenuItem miViewCode;
		private ToolStripMenuItem miDisplayStyle;
		private ToolStripMenuItem miDisplayStyleNone;
		private ToolStripMenuItem miDisplayStyleShort;
		private ToolStripMenuItem miDisplayStyleFull;
		private ToolStripMenuItem miMoveDown;
		private ToolStripMenuItem miMoveUp;
		private ToolStripMenuItem miMoveOut;
		private ToolStripMenuItem miMoveIn;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripSeparator toolStripSeparator4;

		/// <summary>
		/// Use method InitializeComponent to initialize your user controls.
		/// </summary>
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			// ContextMenu is created with the components container, so disposing the container
			// also releases the menu.
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the context menu
		/// </summary>
		protected ContextMenuStrip ContextMenu { get; private set; }

		/// <summary>
		/// Gets the outline control
		/// </summary>
		protected OutlineControl OutlineControl { get; private set; }

		/// <summary>
		/// Shows the context menu
		/// </summary>
		/// <param name="screenLocation">Screen location at which to show the context menu</param>
		public virtual void ShowContextMenu(Point screenLocation)
		{
			// Recomputing state on every show makes the move items match the selection at that
			// moment, not when the menu was built.
			UpdateMenu();
			ContextMenu.Show(screenLocation);
		}

		/// <summary>
		/// Gets the <see cref="IFormDesignerCommands" /> that define processing of
		/// Cut, Copy, Paste and other commands.
		/// </summary>
		protected IFormDesignerCommands DesignerCommands
		{
			get
			{
				// A null result means no designer is attached; every command handler checks for
				// this and then does nothing.
				if (OutlineControl == null || OutlineControl.FormDesignerControl == null)
					return null;
				else
					return OutlineControl.FormDesignerControl.DesignerCommands;
			}
		}

		/// <summary>
		/// Updates the enabled state of menu items.
		/// </summary>
		protected void UpdateMenu()
		{
			// OutlineControl is dereferenced here without a null check, unlike in the click
			// handlers.
			miMoveDown.Enabled = OutlineControl.CanMoveDown();
			miMoveUp.Enabled = OutlineControl.CanMoveUp();
			miMoveIn.Enabled = OutlineControl.CanMoveIn();
			miMoveOut.Enabled = OutlineControl.CanMoveOut();
			miDisplayStyleNone.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.None;
			miDisplayStyleShort.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.Short;
			miDisplayStyleFull.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.Full;
		}

		protected void CutItem_Click(object sender, EventArgs e)
		{
			// Only the move items are enabled or disabled by UpdateMenu, so Cut stays clickable
			// and this Can check is what blocks a disallowed cut.
			if (DesignerCommands != null && DesignerCommands.CanCut)
				DesignerCommands?.Cut();
		}

		protected void CopyItem_Click(object sender, EventArgs e)
		{
			if (DesignerCommands != null && DesignerCommands.CanCopy)
				DesignerCommands?.Copy();
		}

		protected void PasteItem_Click(object sender, EventArgs e)
		{
			if (DesignerCommands != null && DesignerCommands.CanPaste)
				DesignerCommands?.Paste();
		}

		protected void DeleteItem_CLick(object sender, EventArgs e)
		{
			if (DesignerCommands != null && DesignerCommands.CanDelete)
				DesignerCommands?.Delete();
		}

		protected void PropertiesItem_Click(object sender, EventArgs e)
		{
			if (DesignerCommands != null && DesignerCommands.CanProperties)
				DesignerCommands.Properties();
		}

		protected void RenameItem_Click(object sender, EventArgs e)
		{
			// Rename and move handlers skip any Can check; for moves they rely on UpdateMenu
			// having disabled the items that cannot run.
			OutlineControl?.ShowRenameSelectedNodeUI();
		}

		protected void MoveDownItem_Click(object sender, EventArgs e)
		{
			OutlineControl?.MoveDown();
		}

		protected void MoveUpItem_Click(object sender, EventArgs e)
		{
			OutlineControl?.MoveUp();
		}

		protected void MoveInItem_Click(object sender, EventArgs e)
		{
			OutlineControl?.MoveIn();
		}

		protected void MoveOutItem_Click(object sender, EventArgs e)
		{
			OutlineControl?.MoveOut();
		}

		protected void ViewCodeItem_Click(object sender, EventArgs e)
		{
			if (DesignerCommands != null && DesignerCommands.CanViewCode)
				DesignerCommands.ViewCode();
		}

		/// <summary>
		/// The display style check marks are set here from the outline's style and are refreshed
		/// by UpdateMenu each time the menu is shown.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ContextMenu = new ContextMenuStrip(components);
			miCut = new ToolStripMenuItem();
			miCopy = new ToolStripMenuItem();
			miPaste = new ToolStripMenuItem();
			miDelete = new ToolStripMenuItem();
			toolStripSeparator1 = new ToolStripSeparator();
			miProperties = new ToolStripMenuItem();
			toolStripSeparator2 = new ToolStripSeparator();
			miRename = new ToolStripMenuItem();
			miViewCode = new ToolStripMenuItem();
			toolStripSeparator3 = new ToolStripSeparator();
			toolStripSeparator4 = new ToolStripSeparator();

			miDisplayStyle = new ToolStripMenuItem();
			miDisplayStyleNone = new ToolStripMenuItem();
			miDisplayStyleShort = new ToolStripMenuItem();
			miDisplayStyleFull = new ToolStripMenuItem();

			miMoveDown = new ToolStripMenuItem();
			miMoveUp = new ToolStripMenuItem();
			miMoveIn = new ToolStripMenuItem();
			miMoveOut = new ToolStripMenuItem();

			ContextMenu.SuspendLayout();
			SuspendLayout();
			// 
			// ContextMenu
			// 
			ContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			    miCut,
			    miCopy,
			    miPaste,
			    miDelete,
			    toolStripSeparator1,
			    miRename,
			    toolStripSeparator2,
			    miViewCode,
			    miDisplayStyle,
			    toolStripSeparator3,
			    miMoveDown,
			    miMoveUp,
			    miMoveOut,
			    miMoveIn,
			    toolStripSeparator4,
			    miProperties});
			ContextMenu.Name = "ContextMenu";
			ContextMenu.Size = new System.Drawing.Size(154, 280);
			// 
			// miCut
			// 
			miCut.Name = "miCut";
			miCut.Size = new System.Drawing.Size(153, 22);
			miCut.Text = Veldevik.Common.StringConsts.MenuCutCaption;

            miCut.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
			miCut.Image = KnownDesignerImages.CutHS;
			miCut.Click += new EventHandler(CutItem_Click);
			// 
			// miCopy
			// 
			miCopy.Name = "miCopy";
			miCopy.Size = new System.Drawing.Size(153, 22);
			miCopy.Text = Veldevik.Common.StringConsts.MenuCopyCaption;
            miCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
			miCopy.Image = KnownDesignerImages.CopyHS;
			miCopy.Click += new EventHandler(CopyItem_Click);
			// 
			// miPaste
			// 
			miPaste.Name = "miPaste";
			miPaste.Size = new System.Drawing.Size(153, 22);
			miPaste.Text = Veldevik.Common.StringConsts.MenuPasteCaption;
			miPaste.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
			miPaste.Image = KnownDesignerImages.PasteHS;
			miPaste.Click += new EventHandler(PasteItem_Click);
			// 
			// miDelete
			// 
			miDelete.Name = "miDelete";
			miDelete.Size = new System.Drawing.Size(153, 22);
			miDelete.Text = Veldevik.Common.StringConsts.MenuDeleteCaption;
			miDelete.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Delete)));
			miDelete.Image = KnownDesignerImages.DeleteHS;
			miDelete.Click += new EventHandler(DeleteItem_CLick);
			// 
			// miProperties
			// 
			miProperties.Name = "miProperties";
			miProperties.Size = new System.Drawing.Size(153, 22);
			miProperties.Text = Veldevik.Common.StringConsts.MenuPropertiesCaption;
			miProperties.Image = KnownDesignerImages.Properties;
			miProperties.Click += new EventHandler(PropertiesItem_Click);
			// 
			// miRename
			// 
			miRename.Name = "miRename";
			miRename.Size = new System.Drawing.Size(153, 22);
			miRename.Text = Veldevik.Common.StringConsts.MenuRenameCaption;
			miRename.Click += new EventHandler(RenameItem_Click);
			// 
			// miViewCode
			// 
			miViewCode.Name = "miViewCode";
			miViewCode.Size = new System.Drawing.Size(153, 22);
			miViewCode.Text = Veldevik.Common.StringConsts.MenuViewCodeCaption;
			miViewCode.ShortcutKeys = Keys.F7;
			miViewCode.Click += new EventHandler(ViewCodeItem_Click);

			// 
			// miDisplayStyle
			// 
			this.miDisplayStyle.Name = "miDisplayStyle";
			this.miDisplayStyle.Size = new System.Drawing.Size(153, 22);
			this.miDisplayStyle.Text = "Display Style";
			this.miDisplayStyle.ToolTipText = "Type Name Display Style";

			this.miDisplayStyle.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.miDisplayStyleNone,
				this.miDisplayStyleShort,
				this.miDisplayStyleFull});

			this.miDisplayStyle.DropDownItemClicked +=
	new System.Windows.Forms.ToolStripItemClickedEventHandler(this.DisplayStyle_DropDownItemClicked);
			
			// 
			// miDisplayStyleNone
			// 
			this.miDisplayStyleNone.Name = "miDisplayStyleNone";
			this.miDisplayStyleNone.Size = new System.Drawing.Size(153, 22);
			this.miDisplayStyleNone.Text = OutlineControlTypeNameDisplayStyle.None.ToString();
			this.miDisplayStyleNone.Tag = OutlineControlTypeNameDisplayStyle.None;
			this.miDisplayStyleNone.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.None;
			this.miDisplayStyleNone.CheckOnClick = true;

			// 
			// miDisplayStyleShort
			// 
			this.miDisplayStyleShort.Name = "miDisplayStyleShort";
			this.miDisplayStyleShort.Size = new System.Drawing.Size(153, 22);
			this.miDisplayStyleShort.Text = OutlineControlTypeNameDisplayStyle.Short.ToString();
			this.miDisplayStyleShort.Tag = OutlineControlTypeNameDisplayStyle.Short;
			this.miDisplayStyleShort.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.Short;
			this.miDisplayStyleShort.CheckOnClick = true;

			// 
			// miDisplayStyleFull
			// 
			this.miDisplayStyleFull.Name = "miDisplayStyleFull";
			this.miDisplayStyleFull.Size = new System.Drawing.Size(153, 22);
			this.miDisplayStyleFull.Text = OutlineControlTypeNameDisplayStyle.Full.ToString();
			this.miDisplayStyleFull.Tag = OutlineControlTypeNameDisplayStyle.Full;
			this.miDisplayStyleFull.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.Full;
			this.miDisplayStyleFull.CheckOnClick = true;
			// 
			// miMoveDown
			// 
			miMoveDown.Name = "miMoveDown";
			miMoveDown.Size = new System.Drawing.Size(153, 22);
			miMoveDown.Text = "Move Down";
			miMoveDown.Image = KnownDesignerImages.MoveDown;
			miMoveDown.ToolTipText = "Move down in container";
			miMoveDown.Click += new EventHandler(MoveDownItem_Click);
			// 
			// miMoveUp
			// 
			miMoveUp.Name = "miMoveUp";
			miMoveUp.Size = new System.Drawing.Size(153, 22);
			miMoveUp.Text = "Move Up";
			miMoveUp.Image = KnownDesignerImages.MoveUp;
			miMoveUp.ToolTipText = "Move up in container";
			miMoveUp.Click += new EventHandler(MoveUpItem_Click);
			// 
			// miMoveIn
			// 
			miMoveIn.Name = "miMoveIn";
			miMoveIn.Size = new System.Drawing.Size(153, 22);
			miMoveIn.Text = "Move In";
			miMoveIn.Image = KnownDesignerImages.MoveInto;
			miMoveIn.ToolTipText = "Move into next container";
			miMoveIn.Click += new EventHandler(MoveInItem_Click);
			// 
			// miMoveOut
			// 
			miMoveOut.Name = "miMoveOut";
			miMoveOut.Size = new System.Drawing.Size(153, 22);
			miMoveOut.Text = "Move Out";
			miMoveOut.Image = KnownDesignerImages.MoveOut;
			miMoveOut.ToolTipText = "Move out of current container";
			miMoveOut.Click += new EventHandler(MoveOutItem_Click);
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new System.Drawing.Size(150, 6);
			// 
			// toolStripSeparator2
			// 
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new System.Drawing.Size(150, 6);
			// 
			// toolStripSeparator3
			// 
			toolStripSeparator3.Name = "toolStripSeparator3";
			toolStripSeparator3.Size = new System.Drawing.Size(150, 6);
			// 
			// toolStripSeparator4
			// 
			toolStripSeparator4.Name = "toolStripSeparator4";
			toolStripSeparator4.Size = new System.Drawing.Size(150, 6);
			// 
			// ToolboxContextMenu
			// 
			Name = "ToolboxContextMenu";
			ContextMenu.ResumeLayout(false);
			ResumeLayout(false);

		}
		private void DisplayStyle_DropDownItemClicked(object sender,
	System.Windows.Forms.ToolStripItemClickedEventArgs e)
		{
			// Clearing every sibling keeps the style choices exclusive; the foreach cast requires
			// all drop-down items to be ToolStripMenuItem, so adding a separator here would throw.
			ToolStripMenuItem parentItem = e.ClickedItem.OwnerItem as ToolStripMenuItem;
			if (parentItem != null)
			{
				foreach (ToolStripMenuItem item in parentItem.DropDownItems)
					item.Checked = false;
			}

			// Each style item carries its enum value as Tag, so clicking Short sets the outline to
			// Short; the check marks are derived again from the outline's style on the next show.
			object tag = e.ClickedItem.Tag;
			if (tag != null && tag is OutlineControlTypeNameDisplayStyle)
				this.OutlineControl.TypeNameDisplayStyle = (OutlineControlTypeNameDisplayStyle)tag;
		}
	}
}

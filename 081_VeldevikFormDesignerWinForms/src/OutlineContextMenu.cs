/*
 * Builds and shows a context menu of item commands for an outline control. Cut, copy, paste,
 * delete, properties and view code go through the designer commands of the outline control's form
 * designer control, and each runs only when its matching Can flag is true. Rename and the four
 * move commands call the outline control directly. Before each display, the menu reads the outline
 * control's current state to set which move items are enabled and which display-style entry is
 * checked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.FormDesigner.WinForms.Properties;

namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// Implements a context menu for <see cref="OutlineControl"/>
/// disigner control.
/// </summary>
[ToolboxItem(false)]
public class OutlineContextMenu : UserControl
{
    private System.Windows.Forms.ToolStripMenuItem miCut;
    private System.Windows.Forms.ToolStripMenuItem miCopy;
    private System.Windows.Forms.ToolStripMenuItem miPaste;
    private System.Windows.Forms.ToolStripMenuItem miDelete;
    private System.Windows.Forms.ToolStripMenuItem miProperties;
    private System.Windows.Forms.ToolStripMenuItem miRename;
    private System.Windows.Forms.ToolStripMenuItem miViewCode;
    /// <summary>
    /// Parent of the three style entries; each entry keeps its enum value in Tag, which
    /// DisplayStyle_DropDownItemClicked reads.
    /// </summary>
    private System.Windows.Forms.ToolStripMenuItem miDisplayStyle;
    private System.Windows.Forms.ToolStripMenuItem miDisplayStyleNone;
    private System.Windows.Forms.ToolStripMenuItem miDisplayStyleShort;
    private System.Windows.Forms.ToolStripMenuItem miDisplayStyleFull;
    private System.Windows.Forms.ToolStripMenuItem miMoveDown;
    private System.Windows.Forms.ToolStripMenuItem miMoveUp;
    private System.Windows.Forms.ToolStripMenuItem miMoveOut;
    private System.Windows.Forms.ToolStripMenuItem miMoveIn;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
    /// <summary>
    /// Owns the ContextMenuStrip created in InitializeComponent, so disposing it also releases the
    /// menu.
    /// </summary>
    private System.ComponentModel.IContainer components;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="OutlineContextMenu"/> class.
    /// </summary>
    /// <param name="outlineControl"><see cref="OutlineControl"/>.</param>
    public OutlineContextMenu(OutlineControl outlineControl)
    {
        // Must be set before InitializeComponent, which reads OutlineControl.TypeNameDisplayStyle
        // to set the first check marks.
        this.OutlineControl = outlineControl;
        InitializeComponent();
        // Runs after InitializeComponent because ContextMenu is null until that method creates it.
        DisplayScalingHelper.SetToolStripImageScaling(ContextMenu);
    }

    /// <summary>
    /// Gets context menu.
    /// </summary>
    protected ContextMenuStrip ContextMenu
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets outline control.
    /// </summary>
    protected OutlineControl OutlineControl
    {
        get;
        private set;
    }

    /// <summary>
    /// Displays context menu.
    /// </summary>
    /// <param name="screenLocation"></param>
    public virtual void ShowContextMenu(System.Drawing.Point screenLocation)
    {
        // Refreshes first, so enabled and checked states match the outline control when the menu
        // opens rather than when it was built.
        UpdateMenu();
        ContextMenu.Show(screenLocation);
    }

    /// <summary>
    /// Gets designer commands.
    /// </summary>
    protected IFormDesignerCommands DesignerCommands
    {
        get
        {
            // Yields null when either link in the chain is missing. The designer-command handlers
            // then do nothing.
            if (OutlineControl is null || OutlineControl.FormDesignerControl is null)
                return null;
            return OutlineControl.FormDesignerControl.DesignerCommands;
        }
    }

    /// <summary>
    /// Updates the menu enabled property.
    /// </summary>
    protected void UpdateMenu()
    {
        // Each move item copies the matching Can query. Because the style is a single enum value,
        // at most one style entry ends up checked.
        this.miMoveDown.Enabled = OutlineControl.CanMoveDown();
        this.miMoveUp.Enabled = OutlineControl.CanMoveUp();
        this.miMoveIn.Enabled = OutlineControl.CanMoveIn();
        this.miMoveOut.Enabled = OutlineControl.CanMoveOut();
        this.miDisplayStyleNone.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.None;
        this.miDisplayStyleShort.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.Short;
        this.miDisplayStyleFull.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.Full;
    }

    /// <summary>
    /// Called when cut menu item is clicked.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event raised when the menu item is clicked.</param>
    protected void CutItem_Click(object sender, System.EventArgs e)
    {
        // The property is read again on each access, so the Can check and the call each walk the
        // outline control to its designer commands.
        if (DesignerCommands != null && DesignerCommands.CanCut)
        {
            DesignerCommands?.Cut();
        }
    }

    /// <summary>
    /// Called when copy menu item is clicked.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event raised when the menu item is clicked.</param>
    protected void CopyItem_Click(object sender, System.EventArgs e)
    {
        if (DesignerCommands != null && DesignerCommands.CanCopy)
        {
            DesignerCommands?.Copy();
        }
    }

    /// <summary>
    /// Called when paste menu item is clicked.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event raised when the menu item is clicked.</param>
    protected void PasteItem_Click(object sender, System.EventArgs e)
    {
        if (DesignerCommands != null && DesignerCommands.CanPaste)
        {
            DesignerCommands?.Paste();
        }
    }

    /// <summary>
    /// Called when delete menu item is clicked.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event raised when the menu item is clicked.</param>
    protected void DeleteItem_CLick(object sender, System.EventArgs e)
    {
        if (DesignerCommands != null && DesignerCommands.CanDelete)
        {
            DesignerCommands?.Delete();
        }
    }

    /// <summary>
    /// Called when properties menu item is clicked.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event raised when the menu item is clicked.</param>
    protected void PropertiesItem_Click(object sender, System.EventArgs e)
    {
        if (DesignerCommands != null && DesignerCommands.CanProperties)
        {
            DesignerCommands.Properties();
        }
    }

    /// <summary>
    /// Called when rename menu item is clicked.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event raised when the menu item is clicked.</param>
    protected void RenameItem_Click(object sender, System.EventArgs e)
    {
        // Rename and move handlers skip the designer commands and act on the outline control
        // itself. The null-conditional call makes them do nothing when no outline control is set.
        this.OutlineControl?.ShowRenameSelectedNodeUI();
    }

    /// <summary>
    /// Called when move down menu item is clicked.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event raised when the menu item is clicked.</param>
    protected void MoveDownItem_Click(object sender, System.EventArgs e)
    {
        this.OutlineControl?.MoveDown();
    }

    /// <summary>
    /// Called when move up menu item is clicked.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event raised when the menu item is clicked.</param>
    protected void MoveUpItem_Click(object sender, System.EventArgs e)
    {
        this.OutlineControl?.MoveUp();
    }

    /// <summary>
    /// Called when move in menu item is clicked.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event raised when the menu item is clicked.</param>
    protected void MoveInItem_Click(object sender, System.EventArgs e)
    {
        this.OutlineControl?.MoveIn();
    }

    /// <summary>
    /// Called when move out menu item is clicked.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event raised when the menu item is clicked.</param>
    protected void MoveOutItem_Click(object sender, System.EventArgs e)
    {
        this.OutlineControl?.MoveOut();
    }

    /// <summary>
    /// Called when view code menu item is clicked.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event raised when the menu item is clicked.</param>
    protected void ViewCodeItem_Click(object sender, System.EventArgs e)
    {
        if (DesignerCommands != null && DesignerCommands.CanViewCode)
        {
            DesignerCommands.ViewCode();
        }
    }

    /// <summary>
    /// The AddRange order below sets the visible menu order, not the order in which the items are
    /// created. The groups are clipboard and delete, rename, code and display style, the moves,
    /// then properties last.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.ContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miCut = new System.Windows.Forms.ToolStripMenuItem();
        this.miCopy = new System.Windows.Forms.ToolStripMenuItem();
        this.miPaste = new System.Windows.Forms.ToolStripMenuItem();
        this.miDelete = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.miProperties = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.miRename = new System.Windows.Forms.ToolStripMenuItem();
        this.miViewCode = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
        this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
        this.miDisplayStyle = new System.Windows.Forms.ToolStripMenuItem();
        this.miDisplayStyleNone = new System.Windows.Forms.ToolStripMenuItem();
        this.miDisplayStyleShort = new System.Windows.Forms.ToolStripMenuItem();
        this.miDisplayStyleFull = new System.Windows.Forms.ToolStripMenuItem();
        this.miMoveDown = new System.Windows.Forms.ToolStripMenuItem();
        this.miMoveUp = new System.Windows.Forms.ToolStripMenuItem();
        this.miMoveIn = new System.Windows.Forms.ToolStripMenuItem();
        this.miMoveOut = new System.Windows.Forms.ToolStripMenuItem();
        this.ContextMenu.SuspendLayout();
        this.SuspendLayout();

        this.ContextMenu.Items.AddRange(new ToolStripItem[] {
            this.miCut,
            this.miCopy,
            this.miPaste,
            this.miDelete,
            this.toolStripSeparator1,

            this.miRename,
            this.toolStripSeparator2,

            this.miViewCode,
            this.miDisplayStyle,
            this.toolStripSeparator3,

            this.miMoveDown,
            this.miMoveUp,
            this.miMoveOut,
            this.miMoveIn,
            this.toolStripSeparator4,

            this.miProperties
        });
        this.ContextMenu.Name = "ContextMenu";
        this.ContextMenu.Size = new System.Drawing.Size(154, 280);

        this.miCut.Name = "miCut";
        this.miCut.Size = new System.Drawing.Size(153, 22);
        this.miCut.Text = StringConsts.MenuCutCaption;
        this.miCut.ShortcutKeys = Keys.X | Keys.Control;
        this.miCut.Image = Resources.CutHS;
        this.miCut.Click += new System.EventHandler(this.CutItem_Click);

        this.miCopy.Name = "miCopy";
        this.miCopy.Size = new System.Drawing.Size(153, 22);
        this.miCopy.Text = StringConsts.MenuCopyCaption;
        this.miCopy.ShortcutKeys = Keys.C | Keys.Control;
        this.miCopy.Image = Resources.CopyHS;
        this.miCopy.Click += new System.EventHandler(this.CopyItem_Click);

        this.miPaste.Name = "miPaste";
        this.miPaste.Size = new System.Drawing.Size(153, 22);
        this.miPaste.Text = StringConsts.MenuPasteCaption;
        this.miPaste.ShortcutKeys = Keys.V | Keys.Control;
        this.miPaste.Image = Resources.PasteHS;
        this.miPaste.Click += new System.EventHandler(this.PasteItem_Click);

        this.miDelete.Name = "miDelete";
        this.miDelete.Size = new System.Drawing.Size(153, 22);
        this.miDelete.Text = StringConsts.MenuDeleteCaption;
        this.miDelete.ShortcutKeys = Keys.Delete;
        this.miDelete.Image = Resources.DeleteHS;
        this.miDelete.Click += new System.EventHandler(this.DeleteItem_CLick);

        this.miProperties.Name = "miProperties";
        this.miProperties.Size = new System.Drawing.Size(153, 22);
        this.miProperties.Text = StringConsts.MenuPropertiesCaption;
        this.miProperties.Image = Resources.Properties;
        this.miProperties.Click += new System.EventHandler(this.PropertiesItem_Click);

        this.miRename.Name = "miRename";
        this.miRename.Size = new System.Drawing.Size(153, 22);
        this.miRename.Text = StringConsts.MenuRenameCaption;
        this.miRename.Click += new System.EventHandler(this.RenameItem_Click);

        this.miViewCode.Name = "miViewCode";
        this.miViewCode.Size = new System.Drawing.Size(153, 22);
        this.miViewCode.Text = StringConsts.MenuViewCodeCaption;
        this.miViewCode.ShortcutKeys = Keys.F7;
        this.miViewCode.Click += new System.EventHandler(this.ViewCodeItem_Click);

        this.miDisplayStyle.Name = "miDisplayStyle";
        this.miDisplayStyle.Size = new System.Drawing.Size(153, 22);
        this.miDisplayStyle.Text = "Display Style";
        this.miDisplayStyle.ToolTipText = "Type Name Display Style";
        this.miDisplayStyle.DropDownItems.AddRange(new ToolStripItem[] {
            this.miDisplayStyleNone,
            this.miDisplayStyleShort,
            this.miDisplayStyleFull
        });
        this.miDisplayStyle.DropDownItemClicked += DisplayStyle_DropDownItemClicked;

        this.miDisplayStyleNone.Name = "miDisplayStyleNone";
        this.miDisplayStyleNone.Size = new System.Drawing.Size(153, 22);
        this.miDisplayStyleNone.Text = OutlineControlTypeNameDisplayStyle.None.ToString();
        this.miDisplayStyleNone.Tag = OutlineControlTypeNameDisplayStyle.None;
        this.miDisplayStyleNone.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.None;
        this.miDisplayStyleNone.CheckOnClick = true;

        this.miDisplayStyleShort.Name = "miDisplayStyleShort";
        this.miDisplayStyleShort.Size = new System.Drawing.Size(153, 22);
        this.miDisplayStyleShort.Text = OutlineControlTypeNameDisplayStyle.Short.ToString();
        this.miDisplayStyleShort.Tag = OutlineControlTypeNameDisplayStyle.Short;
        this.miDisplayStyleShort.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.Short;
        this.miDisplayStyleShort.CheckOnClick = true;

        this.miDisplayStyleFull.Name = "miDisplayStyleFull";
        this.miDisplayStyleFull.Size = new System.Drawing.Size(153, 22);
        this.miDisplayStyleFull.Text = OutlineControlTypeNameDisplayStyle.Full.ToString();
        this.miDisplayStyleFull.Tag = OutlineControlTypeNameDisplayStyle.Full;
        this.miDisplayStyleFull.Checked = OutlineControl.TypeNameDisplayStyle == OutlineControlTypeNameDisplayStyle.Full;
        this.miDisplayStyleFull.CheckOnClick = true;

        this.miMoveDown.Name = "miMoveDown";
        this.miMoveDown.Size = new System.Drawing.Size(153, 22);
        this.miMoveDown.Text = "Move Down";
        this.miMoveDown.Image = Resources.MoveDown;
        this.miMoveDown.ToolTipText = "Move down in container";
        this.miMoveDown.Click += new System.EventHandler(this.MoveDownItem_Click);

        this.miMoveUp.Name = "miMoveUp";
        this.miMoveUp.Size = new System.Drawing.Size(153, 22);
        this.miMoveUp.Text = "Move Up";
        this.miMoveUp.Image = Resources.MoveUp;
        this.miMoveUp.ToolTipText = "Move up in container";
        this.miMoveUp.Click += new System.EventHandler(this.MoveUpItem_Click);
        this.miMoveIn.Name = "miMoveIn";
        this.miMoveIn.Size = new System.Drawing.Size(153, 22);
        this.miMoveIn.Text = "Move In";
        this.miMoveIn.Image = Resources.MoveInto;
        this.miMoveIn.ToolTipText = "Move into next container";
        this.miMoveIn.Click += new System.EventHandler(this.MoveInItem_Click);

        this.miMoveOut.Name = "miMoveOut";
        this.miMoveOut.Size = new System.Drawing.Size(153, 22);
        this.miMoveOut.Text = "Move Out";
        this.miMoveOut.Image = Resources.MoveOut;
        this.miMoveOut.ToolTipText = "Move out of current container";
        this.miMoveOut.Click += new System.EventHandler(this.MoveOutItem_Click);

        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new System.Drawing.Size(150, 6);
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        this.toolStripSeparator2.Size = new System.Drawing.Size(150, 6);
        this.toolStripSeparator3.Name = "toolStripSeparator3";
        this.toolStripSeparator3.Size = new System.Drawing.Size(150, 6);
        this.toolStripSeparator4.Name = "toolStripSeparator4";
        this.toolStripSeparator4.Size = new System.Drawing.Size(150, 6);

        this.Name = "ToolboxContextMenu";
        this.ContextMenu.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    private void DisplayStyle_DropDownItemClicked(
        object sender,
        ToolStripItemClickedEventArgs e)
    {
        // The owner of a clicked style entry is the Display Style parent. Clearing the checks on
        // all of its entries removes any stale mark, and UpdateMenu rebuilds the checks from the
        // outline control the next time the menu is shown.
        var item = e.ClickedItem.OwnerItem as ToolStripMenuItem;
        if (item != null)
        {
            // The cast in the foreach relies on the submenu holding only the three
            // ToolStripMenuItem entries added in InitializeComponent.
            foreach (ToolStripMenuItem i in item.DropDownItems)
            {
                i.Checked = false;
            }
        }

        // Tag carries the enum value set in InitializeComponent. For example, clicking the entry
        // whose text is "Short" sets TypeNameDisplayStyle to Short.
        var v = e.ClickedItem.Tag;
        if (v != null && v is OutlineControlTypeNameDisplayStyle)
        {
            OutlineControl.TypeNameDisplayStyle = (OutlineControlTypeNameDisplayStyle)v;
        }
    }
}

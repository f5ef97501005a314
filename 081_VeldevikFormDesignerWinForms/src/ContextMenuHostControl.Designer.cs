namespace Veldevik.FormDesigner.WinForms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Windows.Forms;
    using Veldevik.Common;

    [ToolboxItem(false)]
    public sealed class ContextMenuHostControl : UserControl
    {
        private IServiceProvider serviceProvider;
        private IContainer components;
        private ContextMenuStrip designObjectContextMenuStrip;
        private ToolStripMenuItem bringToFrontToolStripMenuItem;
        private ToolStripMenuItem sendToBackToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem cutToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem propertiesToolStripMenuItem;
        private ContextMenuStrip designSurfaceContextMenuStrip;
        private ToolStripMenuItem pasteToolStripMenuItem2;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem propertiesToolStripMenuItem2;
        private ToolStripSeparator toolStripMenuItem4;
        private ToolStripMenuItem alignmentToolStripMenuItem;
        private ToolStripMenuItem centerHorizontallyToolStripMenuItem;
        private ToolStripMenuItem centerVerticallyToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem5;
        private ToolStripMenuItem alignLeftsToolStripMenuItem;
        private ToolStripMenuItem alignCentersToolStripMenuItem;
        private ToolStripMenuItem alignRightsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem alignTopsToolStripMenuItem;
        private ToolStripMenuItem alignMiddlesToolStripMenuItem;
        private ToolStripMenuItem alignBottomsToolStripMenuItem;
        private ToolStripMenuItem sizeToolStripMenuItem;
        private ToolStripMenuItem makeSameWidthToolStripMenuItem;
        private ToolStripMenuItem makeSameHeightToolStripMenuItem;
        private ToolStripMenuItem makeSameSizeToolStripMenuItem;
        private ToolStripMenuItem spacingToolStripMenuItem;
        private ToolStripMenuItem makeHorizontalSpacingEqualToolStripMenuItem;
        private ToolStripMenuItem removeHorizontalSpacingToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem7;
        private ToolStripMenuItem makeVerticalSpacingEqualToolStripMenuItem;
        private ToolStripMenuItem removeVerticalSpacingToolStripMenuItem;

        public enum MenuPurpose
        {
            SingleObject,
            MultipleObjects,
            Surface,
        }

        public ContextMenuHostControl()
        {
            InitializeComponent();
            SetToolStripImageScaling();
        }

        public ContextMenuStrip GetContextMenuStrip(MenuPurpose purpose)
        {
            switch (purpose)
            {
                case MenuPurpose.SingleObject:
                    SetMultiObjectCommandsVisibility(false);
                    return this.designObjectContextMenuStrip;
                case MenuPurpose.MultipleObjects:
                    SetMultiObjectCommandsVisibility(true);
                    return this.designObjectContextMenuStrip;
                case MenuPurpose.Surface:
                    return this.designSurfaceContextMenuStrip;
                default:
                    return null;
            }
        }

        public void Initialize(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            this.InitializeDesignObjectContextMenu();
            this.InitializeDesignSurfaceContextMenu();
            this.LoadFromResource();
        }

        public void Localize()
        {
            LoadFromResource();
        }

        private void SetToolStripImageScaling()
        {
            DisplayScalingHelper.SetToolStripImageScaling(this.designObjectContextMenuStrip);
            DisplayScalingHelper.SetToolStripImageScaling(this.designSurfaceContextMenuStrip);
        }

        private void InitializeDesignObjectContextMenu()
        {
            this.cutToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.X;
            this.copyToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.C;
            this.pasteToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.V;
            this.pasteToolStripMenuItem2.ShortcutKeys = Keys.Control | Keys.V;
            this.deleteToolStripMenuItem.ShortcutKeys = Keys.Delete;

            this.bringToFrontToolStripMenuItem.Tag = StandardCommands.BringToFront;
            this.sendToBackToolStripMenuItem.Tag = StandardCommands.SendToBack;
            this.cutToolStripMenuItem.Tag = StandardCommands.Cut;
            this.copyToolStripMenuItem.Tag = StandardCommands.Copy;
            this.pasteToolStripMenuItem.Tag = StandardCommands.Paste;
            this.deleteToolStripMenuItem.Tag = StandardCommands.Delete;
            this.propertiesToolStripMenuItem.Tag = StandardCommands.Properties;
            this.alignLeftsToolStripMenuItem.Tag = StandardCommands.AlignLeft;
            this.alignCentersToolStripMenuItem.Tag = StandardCommands.AlignVerticalCenters;
            this.alignRightsToolStripMenuItem.Tag = StandardCommands.AlignRight;
            this.alignTopsToolStripMenuItem.Tag = StandardCommands.AlignTop;
            this.alignMiddlesToolStripMenuItem.Tag = StandardCommands.AlignHorizontalCenters;
            this.alignBottomsToolStripMenuItem.Tag = StandardCommands.AlignBottom;
            this.makeSameWidthToolStripMenuItem.Tag = StandardCommands.SizeToControlWidth;
            this.makeSameHeightToolStripMenuItem.Tag = StandardCommands.SizeToControlHeight;
            this.makeSameSizeToolStripMenuItem.Tag = StandardCommands.SizeToControl;
            this.makeHorizontalSpacingEqualToolStripMenuItem.Tag = StandardCommands.HorizSpaceMakeEqual;
            this.removeHorizontalSpacingToolStripMenuItem.Tag = StandardCommands.HorizSpaceConcatenate;
            this.makeVerticalSpacingEqualToolStripMenuItem.Tag = StandardCommands.VertSpaceMakeEqual;
            this.removeVerticalSpacingToolStripMenuItem.Tag = StandardCommands.VertSpaceConcatenate;
            this.centerHorizontallyToolStripMenuItem.Tag = StandardCommands.CenterHorizontally;
            this.centerVerticallyToolStripMenuItem.Tag = StandardCommands.CenterVertically;
        }

        private void InitializeDesignSurfaceContextMenu()
        {
            // Context menu for the design surface.
            this.pasteToolStripMenuItem2.Tag = StandardCommands.Paste;
            this.propertiesToolStripMenuItem2.Tag = StandardCommands.Properties;
        }

        private void LoadFromResource()
        {
            this.cutToolStripMenuItem.Text = StringConsts.MenuCutCaption;
            this.copyToolStripMenuItem.Text = StringConsts.MenuCopyCaption;
            this.pasteToolStripMenuItem.Text = StringConsts.MenuPasteCaption;
            this.pasteToolStripMenuItem2.Text = StringConsts.MenuPasteCaption;
            this.deleteToolStripMenuItem.Text = StringConsts.MenuDeleteCaption;
            this.bringToFrontToolStripMenuItem.Text = StringConsts.MenuBringToFrontCaption;
            this.sendToBackToolStripMenuItem.Text = StringConsts.MenuSendToBackCaption;
            this.propertiesToolStripMenuItem.Text = StringConsts.MenuPropertiesCaption;
            this.propertiesToolStripMenuItem2.Text = StringConsts.MenuPropertiesCaption;

            this.alignmentToolStripMenuItem.Text = StringConsts.MenuAlignmentCaption;
            this.alignLeftsToolStripMenuItem.Text = StringConsts.MenuAlignLeftsCaption;
            this.alignCentersToolStripMenuItem.Text = StringConsts.MenuAlignCentersCaption;
            this.alignRightsToolStripMenuItem.Text = StringConsts.MenuAlignRightsCaption;
            this.alignTopsToolStripMenuItem.Text = StringConsts.MenuAlignTopsCaption;
            this.alignMiddlesToolStripMenuItem.Text = StringConsts.MenuAlignMiddlesCaption;
            this.alignBottomsToolStripMenuItem.Text = StringConsts.MenuAlignBottomsCaption;
            this.makeSameWidthToolStripMenuItem.Text = StringConsts.MenuMakeSameWidthCaption;
            this.makeSameHeightToolStripMenuItem.Text = StringConsts.MenuMakeSameHeightCaption;
            this.makeSameSizeToolStripMenuItem.Text = StringConsts.MenuMakeSameSizeCaption;
            this.makeHorizontalSpacingEqualToolStripMenuItem.Text = StringConsts.MenuMakeHorzSpacingEqualCaption;
            this.removeHorizontalSpacingToolStripMenuItem.Text = StringConsts.MenuRemoveHorzSpacingCaption;
            this.makeVerticalSpacingEqualToolStripMenuItem.Text = StringConsts.MenuMakeVertSpacingEqualCaption;
            this.removeVerticalSpacingToolStripMenuItem.Text = StringConsts.MenuRemoveVertSpacingCaption;
            this.centerHorizontallyToolStripMenuItem.Text = StringConsts.MenuCenterHorzCaption;
            this.centerVerticallyToolStripMenuItem.Text = StringConsts.MenuCenterVertCaption;
        }

        private void SetMultiObjectCommandsVisibility(bool visible)
        {
            this.sizeToolStripMenuItem.Visible = visible;
            this.spacingToolStripMenuItem.Visible = visible;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Veldevik.FormDesigner.WinForms.ContextMenuHostControl));
            this.designObjectContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.bringToFrontToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendToBackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.alignmentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.centerHorizontallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.centerVerticallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.alignLeftsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignCentersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignRightsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.alignTopsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignMiddlesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignBottomsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.makeSameWidthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.makeSameHeightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.makeSameSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.spacingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.makeHorizontalSpacingEqualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeHorizontalSpacingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
            this.makeVerticalSpacingEqualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeVerticalSpacingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.designSurfaceContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.pasteToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.propertiesToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.designObjectContextMenuStrip.SuspendLayout();
            this.designSurfaceContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // _DesignObjectContextMenuStrip
            // 
            this.designObjectContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bringToFrontToolStripMenuItem,
            this.sendToBackToolStripMenuItem,
            this.toolStripMenuItem4,
            this.alignmentToolStripMenuItem,
            this.sizeToolStripMenuItem,
            this.spacingToolStripMenuItem,
            this.toolStripMenuItem1,
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripMenuItem2,
            this.propertiesToolStripMenuItem});
            this.designObjectContextMenuStrip.Name = "contextMenuStrip1";
            resources.ApplyResources(this.designObjectContextMenuStrip, "_DesignObjectContextMenuStrip");
            // 
            // bringToFrontToolStripMenuItem
            // 
            this.bringToFrontToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.BringToFrontHS;
            this.bringToFrontToolStripMenuItem.Name = "bringToFrontToolStripMenuItem";
            resources.ApplyResources(this.bringToFrontToolStripMenuItem, "bringToFrontToolStripMenuItem");
            // 
            // sendToBackToolStripMenuItem
            // 
            this.sendToBackToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.SendToBackHS;
            this.sendToBackToolStripMenuItem.Name = "sendToBackToolStripMenuItem";
            resources.ApplyResources(this.sendToBackToolStripMenuItem, "sendToBackToolStripMenuItem");
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            this.toolStripMenuItem4.Tag = "Verbs.Markers.PlaceBelow";
            // 
            // alignmentToolStripMenuItem
            // 
            this.alignmentToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.centerHorizontallyToolStripMenuItem,
            this.centerVerticallyToolStripMenuItem,
            this.toolStripMenuItem5,
            this.alignLeftsToolStripMenuItem,
            this.alignCentersToolStripMenuItem,
            this.alignRightsToolStripMenuItem,
            this.toolStripMenuItem3,
            this.alignTopsToolStripMenuItem,
            this.alignMiddlesToolStripMenuItem,
            this.alignBottomsToolStripMenuItem});
            this.alignmentToolStripMenuItem.Name = "alignmentToolStripMenuItem";
            resources.ApplyResources(this.alignmentToolStripMenuItem, "alignmentToolStripMenuItem");
            // 
            // centerHorizontallyToolStripMenuItem
            // 
            this.centerHorizontallyToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.CenterHorizontallyHS;
            this.centerHorizontallyToolStripMenuItem.Name = "centerHorizontallyToolStripMenuItem";
            resources.ApplyResources(this.centerHorizontallyToolStripMenuItem, "centerHorizontallyToolStripMenuItem");
            // 
            // centerVerticallyToolStripMenuItem
            // 
            this.centerVerticallyToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.CenterVerticallyHS;
            this.centerVerticallyToolStripMenuItem.Name = "centerVerticallyToolStripMenuItem";
            resources.ApplyResources(this.centerVerticallyToolStripMenuItem, "centerVerticallyToolStripMenuItem");
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            // 
            // alignLeftsToolStripMenuItem
            // 
            this.alignLeftsToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.AlignObjectsLeftHS;
            this.alignLeftsToolStripMenuItem.Name = "alignLeftsToolStripMenuItem";
            resources.ApplyResources(this.alignLeftsToolStripMenuItem, "alignLeftsToolStripMenuItem");
            // 
            // alignCentersToolStripMenuItem
            // 
            this.alignCentersToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.AlignObjectsCenteredHorizontalHS;
            this.alignCentersToolStripMenuItem.Name = "alignCentersToolStripMenuItem";
            resources.ApplyResources(this.alignCentersToolStripMenuItem, "alignCentersToolStripMenuItem");
            // 
            // alignRightsToolStripMenuItem
            // 
            this.alignRightsToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.AlignObjectsRightHS;
            this.alignRightsToolStripMenuItem.Name = "alignRightsToolStripMenuItem";
            resources.ApplyResources(this.alignRightsToolStripMenuItem, "alignRightsToolStripMenuItem");
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            // 
            // alignTopsToolStripMenuItem
            // 
            this.alignTopsToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.AlignObjectsTopHS;
            this.alignTopsToolStripMenuItem.Name = "alignTopsToolStripMenuItem";
            resources.ApplyResources(this.alignTopsToolStripMenuItem, "alignTopsToolStripMenuItem");
            // 
            // alignMiddlesToolStripMenuItem
            // 
            this.alignMiddlesToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.AlignObjectsCenteredVerticalHS;
            this.alignMiddlesToolStripMenuItem.Name = "alignMiddlesToolStripMenuItem";
            resources.ApplyResources(this.alignMiddlesToolStripMenuItem, "alignMiddlesToolStripMenuItem");
            // 
            // alignBottomsToolStripMenuItem
            // 
            this.alignBottomsToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.AlignObjectsBottomHS;
            this.alignBottomsToolStripMenuItem.Name = "alignBottomsToolStripMenuItem";
            resources.ApplyResources(this.alignBottomsToolStripMenuItem, "alignBottomsToolStripMenuItem");
            // 
            // sizeToolStripMenuItem
            // 
            this.sizeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.makeSameWidthToolStripMenuItem,
            this.makeSameHeightToolStripMenuItem,
            this.makeSameSizeToolStripMenuItem});
            this.sizeToolStripMenuItem.Name = "sizeToolStripMenuItem";
            resources.ApplyResources(this.sizeToolStripMenuItem, "sizeToolStripMenuItem");
            // 
            // makeSameWidthToolStripMenuItem
            // 
            this.makeSameWidthToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.MakeSameWidthHS;
            this.makeSameWidthToolStripMenuItem.Name = "makeSameWidthToolStripMenuItem";
            resources.ApplyResources(this.makeSameWidthToolStripMenuItem, "makeSameWidthToolStripMenuItem");
            // 
            // makeSameHeightToolStripMenuItem
            // 
            this.makeSameHeightToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.MakeSameHeightHS;
            this.makeSameHeightToolStripMenuItem.Name = "makeSameHeightToolStripMenuItem";
            resources.ApplyResources(this.makeSameHeightToolStripMenuItem, "makeSameHeightToolStripMenuItem");
            // 
            // makeSameSizeToolStripMenuItem
            // 
            this.makeSameSizeToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.MakeSameSizeHS;
            this.makeSameSizeToolStripMenuItem.Name = "makeSameSizeToolStripMenuItem";
            resources.ApplyResources(this.makeSameSizeToolStripMenuItem, "makeSameSizeToolStripMenuItem");
            // 
            // spacingToolStripMenuItem
            // 
            this.spacingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.makeHorizontalSpacingEqualToolStripMenuItem,
            this.removeHorizontalSpacingToolStripMenuItem,
            this.toolStripMenuItem7,
            this.makeVerticalSpacingEqualToolStripMenuItem,
            this.removeVerticalSpacingToolStripMenuItem});
            this.spacingToolStripMenuItem.Name = "spacingToolStripMenuItem";
            resources.ApplyResources(this.spacingToolStripMenuItem, "spacingToolStripMenuItem");
            // 
            // makeHorizontalSpacingEqualToolStripMenuItem
            // 
            this.makeHorizontalSpacingEqualToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.MakeHorizontalSpacingEqual;
            this.makeHorizontalSpacingEqualToolStripMenuItem.Name = "makeHorizontalSpacingEqualToolStripMenuItem";
            resources.ApplyResources(this.makeHorizontalSpacingEqualToolStripMenuItem, "makeHorizontalSpacingEqualToolStripMenuItem");
            // 
            // removeHorizontalSpacingToolStripMenuItem
            // 
            this.removeHorizontalSpacingToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.RemoveHorizontalSpacingHS;
            this.removeHorizontalSpacingToolStripMenuItem.Name = "removeHorizontalSpacingToolStripMenuItem";
            resources.ApplyResources(this.removeHorizontalSpacingToolStripMenuItem, "removeHorizontalSpacingToolStripMenuItem");
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            resources.ApplyResources(this.toolStripMenuItem7, "toolStripMenuItem7");
            // 
            // makeVerticalSpacingEqualToolStripMenuItem
            // 
            this.makeVerticalSpacingEqualToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.MakeVerticalSpacingEqual;
            this.makeVerticalSpacingEqualToolStripMenuItem.Name = "makeVerticalSpacingEqualToolStripMenuItem";
            resources.ApplyResources(this.makeVerticalSpacingEqualToolStripMenuItem, "makeVerticalSpacingEqualToolStripMenuItem");
            // 
            // removeVerticalSpacingToolStripMenuItem
            // 
            this.removeVerticalSpacingToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.RemoveVerticalSpacingHS;
            this.removeVerticalSpacingToolStripMenuItem.Name = "removeVerticalSpacingToolStripMenuItem";
            resources.ApplyResources(this.removeVerticalSpacingToolStripMenuItem, "removeVerticalSpacingToolStripMenuItem");
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.CutHS;
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            resources.ApplyResources(this.cutToolStripMenuItem, "cutToolStripMenuItem");
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.CopyHS;
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.PasteHS;
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            resources.ApplyResources(this.pasteToolStripMenuItem, "pasteToolStripMenuItem");
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.DeleteHS;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Visible = false;
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // propertiesToolStripMenuItem
            // 
            this.propertiesToolStripMenuItem.Image = Veldevik.FormDesigner.WinForms.Properties.Resources.Properties;
            this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            this.propertiesToolStripMenuItem.Visible = false;
            resources.ApplyResources(this.propertiesToolStripMenuItem, "propertiesToolStripMenuItem");
            // 
            // _DesignSurfaceContextMenuStrip
            // 
            this.designSurfaceContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pasteToolStripMenuItem2,
            this.toolStripSeparator1,
            this.propertiesToolStripMenuItem2});
            this.designSurfaceContextMenuStrip.Name = "_DesignSurfaceContextMenuStrip";
            resources.ApplyResources(this.designSurfaceContextMenuStrip, "_DesignSurfaceContextMenuStrip");
            // 
            // pasteToolStripMenuItem2
            // 
            this.pasteToolStripMenuItem2.Image = global::Veldevik.FormDesigner.WinForms.Properties.Resources.PasteHS;
            this.pasteToolStripMenuItem2.Name = "pasteToolStripMenuItem2";
            resources.ApplyResources(this.pasteToolStripMenuItem2, "pasteToolStripMenuItem2");
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // propertiesToolStripMenuItem2
            // 
            this.propertiesToolStripMenuItem2.Image = Veldevik.FormDesigner.WinForms.Properties.Resources.Properties;
            this.propertiesToolStripMenuItem2.Name = "propertiesToolStripMenuItem2";
            this.propertiesToolStripMenuItem2.Visible = false;
            resources.ApplyResources(this.propertiesToolStripMenuItem2, "propertiesToolStripMenuItem2");
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ContextMenuHostControl";
            this.designObjectContextMenuStrip.ResumeLayout(false);
            this.designSurfaceContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

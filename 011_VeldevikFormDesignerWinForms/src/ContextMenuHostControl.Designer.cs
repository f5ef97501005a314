namespace Veldevik.FormDesigner.WinForms
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Windows.Forms;

    using Veldevik.Common;

    [ToolboxItem(false)]
    public sealed class ContextMenuHostControl : UserControl
    {
        public enum MenuPurpose
        {
            SingleObject,
            MultipleObjects,
            Surface,
        }

        private IServiceProvider serviceProvider;
        private IContainer components = null;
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

        public ContextMenuHostControl()
        {
            this.InitializeComponent();
            this.SetToolStripImageScaling();
        }

        public ContextMenuStrip GetContextMenuStrip(MenuPurpose purpose)
        {
            switch (purpose)
            {
                case MenuPurpose.SingleObject:
                    this.SetMultiObjectCommandsVisibility(false);
                    return this.designObjectContextMenuStrip;
                case MenuPurpose.MultipleObjects:
                    this.SetMultiObjectCommandsVisibility(true);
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
            this.LoadFromResource();
        }

        private void SetToolStripImageScaling()
        {
            DisplayScalingHelper.SetToolStripImageScaling(designObjectContextMenuStrip);
            DisplayScalingHelper.SetToolStripImageScaling(designSurfaceContextMenuStrip);
        }

        private void InitializeDesignObjectContextMenu()
        {
            this.cutToolStripMenuItem.ShortcutKeys = (Keys.X | Keys.Control);
            this.copyToolStripMenuItem.ShortcutKeys = (Keys.C | Keys.Control);
            this.pasteToolStripMenuItem.ShortcutKeys = (Keys.V | Keys.Control);
            this.pasteToolStripMenuItem2.ShortcutKeys = (Keys.V | Keys.Control);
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
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ContextMenuHostControl));
            this.designObjectContextMenuStrip = new ContextMenuStrip(this.components);
            this.bringToFrontToolStripMenuItem = new ToolStripMenuItem();
            this.sendToBackToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem4 = new ToolStripSeparator();
            this.alignmentToolStripMenuItem = new ToolStripMenuItem();
            this.centerHorizontallyToolStripMenuItem = new ToolStripMenuItem();
            this.centerVerticallyToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem5 = new ToolStripSeparator();
            this.alignLeftsToolStripMenuItem = new ToolStripMenuItem();
            this.alignCentersToolStripMenuItem = new ToolStripMenuItem();
            this.alignRightsToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem3 = new ToolStripSeparator();
            this.alignTopsToolStripMenuItem = new ToolStripMenuItem();
            this.alignMiddlesToolStripMenuItem = new ToolStripMenuItem();
            this.alignBottomsToolStripMenuItem = new ToolStripMenuItem();
            this.sizeToolStripMenuItem = new ToolStripMenuItem();
            this.makeSameWidthToolStripMenuItem = new ToolStripMenuItem();
            this.makeSameHeightToolStripMenuItem = new ToolStripMenuItem();
            this.makeSameSizeToolStripMenuItem = new ToolStripMenuItem();
            this.spacingToolStripMenuItem = new ToolStripMenuItem();
            this.makeHorizontalSpacingEqualToolStripMenuItem = new ToolStripMenuItem();
            this.removeHorizontalSpacingToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem7 = new ToolStripSeparator();
            this.makeVerticalSpacingEqualToolStripMenuItem = new ToolStripMenuItem();
            this.removeVerticalSpacingToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.cutToolStripMenuItem = new ToolStripMenuItem();
            this.copyToolStripMenuItem = new ToolStripMenuItem();
            this.pasteToolStripMenuItem = new ToolStripMenuItem();
            this.deleteToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripSeparator();
            this.propertiesToolStripMenuItem = new ToolStripMenuItem();
            this.designSurfaceContextMenuStrip = new ContextMenuStrip(this.components);
            this.pasteToolStripMenuItem2 = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.propertiesToolStripMenuItem2 = new ToolStripMenuItem();
            this.designObjectContextMenuStrip.SuspendLayout();
            this.designSurfaceContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            //
            // designObjectContextMenuStrip
            //
            this.designObjectContextMenuStrip.Items.AddRange(new ToolStripItem[] {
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
            this.designObjectContextMenuStrip.Size = new Size(417, 442);
            resources.ApplyResources(this.designObjectContextMenuStrip, "_DesignObjectContextMenuStrip");
            //
            // bringToFrontToolStripMenuItem
            //
            this.bringToFrontToolStripMenuItem.Image = KnownDesignerImages.BringToFrontHS;
            this.bringToFrontToolStripMenuItem.Name = "bringToFrontToolStripMenuItem";
            resources.ApplyResources(this.bringToFrontToolStripMenuItem, "bringToFrontToolStripMenuItem");
            //
            // sendToBackToolStripMenuItem
            //
            this.sendToBackToolStripMenuItem.Image = KnownDesignerImages.SendToBackHS;
            this.sendToBackToolStripMenuItem.Name = "sendToBackToolStripMenuItem";
            this.sendToBackToolStripMenuItem.Size = new Size(416, 42);
            resources.ApplyResources(this.sendToBackToolStripMenuItem, "sendToBackToolStripMenuItem");
            //
            // toolStripMenuItem4
            //
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new Size(413, 6);
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            this.toolStripMenuItem4.Tag = "Verbs.Markers.PlaceBelow";
            //
            // alignmentToolStripMenuItem
            //
            this.alignmentToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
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
            this.alignmentToolStripMenuItem.Size = new Size(416, 42);
            resources.ApplyResources(this.alignmentToolStripMenuItem, "alignmentToolStripMenuItem");
            //
            // centerHorizontallyToolStripMenuItem
            //
            this.centerHorizontallyToolStripMenuItem.Image = KnownDesignerImages.CenterHorizontallyHS;
            this.centerHorizontallyToolStripMenuItem.Name = "centerHorizontallyToolStripMenuItem";
            this.centerHorizontallyToolStripMenuItem.Size = new Size(354, 42);
            resources.ApplyResources(this.centerHorizontallyToolStripMenuItem, "centerHorizontallyToolStripMenuItem");
            //
            // centerVerticallyToolStripMenuItem
            //
            this.centerVerticallyToolStripMenuItem.Image = KnownDesignerImages.CenterVerticallyHS;
            this.centerVerticallyToolStripMenuItem.Name = "centerVerticallyToolStripMenuItem";
            this.centerVerticallyToolStripMenuItem.Size = new Size(354, 42);
            resources.ApplyResources(this.centerVerticallyToolStripMenuItem, "centerVerticallyToolStripMenuItem");
            //
            // toolStripMenuItem5
            //
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new Size(351, 6);
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            //
            // alignLeftsToolStripMenuItem
            //
            this.alignLeftsToolStripMenuItem.Image = KnownDesignerImages.AlignObjectsLeftHS;
            this.alignLeftsToolStripMenuItem.Name = "alignLeftsToolStripMenuItem";
            this.alignLeftsToolStripMenuItem.Size = new Size(354, 42);
            resources.ApplyResources(this.alignLeftsToolStripMenuItem, "alignLeftsToolStripMenuItem");
            //
            // alignCentersToolStripMenuItem
            //
            this.alignCentersToolStripMenuItem.Image = KnownDesignerImages.AlignObjectsCenteredHorizontalHS;
            this.alignCentersToolStripMenuItem.Name = "alignCentersToolStripMenuItem";
            this.alignCentersToolStripMenuItem.Size = new Size(354, 42);
            resources.ApplyResources(this.alignCentersToolStripMenuItem, "alignCentersToolStripMenuItem");
            //
            // alignRightsToolStripMenuItem
            //
            this.alignRightsToolStripMenuItem.Image = KnownDesignerImages.AlignObjectsRightHS;
            this.alignRightsToolStripMenuItem.Name = "alignRightsToolStripMenuItem";
            this.alignRightsToolStripMenuItem.Size = new Size(354, 42);
            resources.ApplyResources(this.alignRightsToolStripMenuItem, "alignRightsToolStripMenuItem");
            //
            // toolStripMenuItem3
            //
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new Size(351, 6);
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            //
            // alignTopsToolStripMenuItem
            //
            this.alignTopsToolStripMenuItem.Image = KnownDesignerImages.AlignObjectsTopHS;
            this.alignTopsToolStripMenuItem.Name = "alignTopsToolStripMenuItem";
            this.alignTopsToolStripMenuItem.Size = new Size(354, 42);
            resources.ApplyResources(this.alignTopsToolStripMenuItem, "alignTopsToolStripMenuItem");
            //
            // alignMiddlesToolStripMenuItem
            //
            this.alignMiddlesToolStripMenuItem.Image = KnownDesignerImages.AlignObjectsCenteredVerticalHS;
            this.alignMiddlesToolStripMenuItem.Name = "alignMiddlesToolStripMenuItem";
            this.alignMiddlesToolStripMenuItem.Size = new Size(354, 42);
            resources.ApplyResources(this.alignMiddlesToolStripMenuItem, "alignMiddlesToolStripMenuItem");
            //
            // alignBottomsToolStripMenuItem
            //
            this.alignBottomsToolStripMenuItem.Image = KnownDesignerImages.AlignObjectsBottomHS;
            this.alignBottomsToolStripMenuItem.Name = "alignBottomsToolStripMenuItem";
            this.alignBottomsToolStripMenuItem.Size = new Size(354, 42);
            resources.ApplyResources(this.alignBottomsToolStripMenuItem, "alignBottomsToolStripMenuItem");
            //
            // sizeToolStripMenuItem
            //
            this.sizeToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
			this.makeSameWidthToolStripMenuItem,
			this.makeSameHeightToolStripMenuItem,
			this.makeSameSizeToolStripMenuItem});
            this.sizeToolStripMenuItem.Name = "sizeToolStripMenuItem";
            this.sizeToolStripMenuItem.Size = new Size(416, 42);
            resources.ApplyResources(this.sizeToolStripMenuItem, "sizeToolStripMenuItem");
            //
            // makeSameWidthToolStripMenuItem
            //
            this.makeSameWidthToolStripMenuItem.Image = KnownDesignerImages.MakeSameWidthHS;
            this.makeSameWidthToolStripMenuItem.Name = "makeSameWidthToolStripMenuItem";
            this.makeSameWidthToolStripMenuItem.Size = new Size(349, 42);
            resources.ApplyResources(this.makeSameWidthToolStripMenuItem, "makeSameWidthToolStripMenuItem");
            //
            // makeSameHeightToolStripMenuItem
            //
            this.makeSameHeightToolStripMenuItem.Image = KnownDesignerImages.MakeSameHeightHS;
            this.makeSameHeightToolStripMenuItem.Name = "makeSameHeightToolStripMenuItem";
            this.makeSameHeightToolStripMenuItem.Size = new Size(349, 42);
            resources.ApplyResources(this.makeSameHeightToolStripMenuItem, "makeSameHeightToolStripMenuItem");
            //
            // makeSameSizeToolStripMenuItem
            //
            this.makeSameSizeToolStripMenuItem.Image = KnownDesignerImages.MakeSameSizeHS;
            this.makeSameSizeToolStripMenuItem.Name = "makeSameSizeToolStripMenuItem";
            this.makeSameSizeToolStripMenuItem.Size = new Size(349, 42);
            resources.ApplyResources(this.makeSameSizeToolStripMenuItem, "makeSameSizeToolStripMenuItem");
            //
            // spacingToolStripMenuItem
            //
            this.spacingToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
			this.makeHorizontalSpacingEqualToolStripMenuItem,
			this.removeHorizontalSpacingToolStripMenuItem,
			this.toolStripMenuItem7,
			this.makeVerticalSpacingEqualToolStripMenuItem,
			this.removeVerticalSpacingToolStripMenuItem});
            this.spacingToolStripMenuItem.Name = "spacingToolStripMenuItem";
            this.spacingToolStripMenuItem.Size = new Size(416, 42);
            resources.ApplyResources(this.spacingToolStripMenuItem, "spacingToolStripMenuItem");
            //
            // makeHorizontalSpacingEqualToolStripMenuItem
            //
            this.makeHorizontalSpacingEqualToolStripMenuItem.Image = KnownDesignerImages.MakeHorizontalSpacingEqual;
            this.makeHorizontalSpacingEqualToolStripMenuItem.Name = "makeHorizontalSpacingEqualToolStripMenuItem";
            this.makeHorizontalSpacingEqualToolStripMenuItem.Size = new Size(495, 42);
            resources.ApplyResources(this.makeHorizontalSpacingEqualToolStripMenuItem, "makeHorizontalSpacingEqualToolStripMenuItem");
            //
            // removeHorizontalSpacingToolStripMenuItem
            //
            this.removeHorizontalSpacingToolStripMenuItem.Image = KnownDesignerImages.RemoveHorizontalSpacingHS;
            this.removeHorizontalSpacingToolStripMenuItem.Name = "removeHorizontalSpacingToolStripMenuItem";
            this.removeHorizontalSpacingToolStripMenuItem.Size = new Size(495, 42);
            resources.ApplyResources(this.removeHorizontalSpacingToolStripMenuItem, "removeHorizontalSpacingToolStripMenuItem");
            //
            // toolStripMenuItem7
            //
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new Size(492, 6);
            resources.ApplyResources(this.toolStripMenuItem7, "toolStripMenuItem7");
            //
            // makeVerticalSpacingEqualToolStripMenuItem
            //
            this.makeVerticalSpacingEqualToolStripMenuItem.Image = KnownDesignerImages.MakeVerticalSpacingEqual;
            this.makeVerticalSpacingEqualToolStripMenuItem.Name = "makeVerticalSpacingEqualToolStripMenuItem";
            this.makeVerticalSpacingEqualToolStripMenuItem.Size = new Size(495, 42);
            resources.ApplyResources(this.makeVerticalSpacingEqualToolStripMenuItem, "makeVerticalSpacingEqualToolStripMenuItem");
            //
            // removeVerticalSpacingToolStripMenuItem
            //
            this.removeVerticalSpacingToolStripMenuItem.Image = KnownDesignerImages.RemoveVerticalSpacingHS;
            this.removeVerticalSpacingToolStripMenuItem.Name = "removeVerticalSpacingToolStripMenuItem";
            this.removeVerticalSpacingToolStripMenuItem.Size = new Size(495, 42);
            resources.ApplyResources(this.removeVerticalSpacingToolStripMenuItem, "removeVerticalSpacingToolStripMenuItem");
            //
            // toolStripMenuItem1
            //
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new Size(416, 6);
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            //
            // cutToolStripMenuItem
            //
            this.cutToolStripMenuItem.Image = KnownDesignerImages.CutHS;
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.Size = new Size(416, 42);
            resources.ApplyResources(this.cutToolStripMenuItem, "cutToolStripMenuItem");
            //
            // copyToolStripMenuItem
            //
            this.copyToolStripMenuItem.Image = KnownDesignerImages.CopyHS;
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new Size(416, 42);
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            //
            // pasteToolStripMenuItem
            //
            this.pasteToolStripMenuItem.Image = KnownDesignerImages.PasteHS;
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new Size(416, 42);
            resources.ApplyResources(this.pasteToolStripMenuItem, "pasteToolStripMenuItem");
            //
            // deleteToolStripMenuItem
            //
            this.deleteToolStripMenuItem.Image = KnownDesignerImages.DeleteHS;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new Size(416, 42);
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            //
            // toolStripMenuItem2
            //
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Visible = false;
            this.toolStripMenuItem2.Size = new Size(416, 6);
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            //
            // propertiesToolStripMenuItem
            //
            this.propertiesToolStripMenuItem.Image = KnownDesignerImages.Properties;
            this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            this.propertiesToolStripMenuItem.Visible = false;
            this.propertiesToolStripMenuItem.Size = new Size(416, 42);
            resources.ApplyResources(this.propertiesToolStripMenuItem, "propertiesToolStripMenuItem");
            //
            // designSurfaceContextMenuStrip
            //
            this.designSurfaceContextMenuStrip.Items.AddRange(new ToolStripItem[] {
			this.pasteToolStripMenuItem2,
			this.toolStripSeparator1,
			this.propertiesToolStripMenuItem2});
            this.designSurfaceContextMenuStrip.Name = "_DesignSurfaceContextMenuStrip";
            this.designSurfaceContextMenuStrip.Size = new Size(396, 94);
            resources.ApplyResources(this.designSurfaceContextMenuStrip, "_DesignSurfaceContextMenuStrip");
            //
            // pasteToolStripMenuItem2
            //
            this.pasteToolStripMenuItem2.Image = KnownDesignerImages.PasteHS;
            this.pasteToolStripMenuItem2.Name = "pasteToolStripMenuItem2";
            this.pasteToolStripMenuItem2.Size = new Size(395, 42);
            resources.ApplyResources(this.pasteToolStripMenuItem2, "pasteToolStripMenuItem2");
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(392, 6);
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            //
            // propertiesToolStripMenuItem2
            //
            this.propertiesToolStripMenuItem2.Image = KnownDesignerImages.Properties;
            this.propertiesToolStripMenuItem2.Name = "propertiesToolStripMenuItem2";
            this.propertiesToolStripMenuItem2.Visible = false;
            this.propertiesToolStripMenuItem2.Size = new Size(395, 42);
            resources.ApplyResources(this.propertiesToolStripMenuItem2, "propertiesToolStripMenuItem2");
            //
            // $this
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleDimensions = new System.Drawing.SizeF(14.0F, 29.0F);
            this.Margin = new Padding(7, 7, 7, 7);
            this.Size = new Size(350, 335);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "ContextMenuHostControl";
            this.designObjectContextMenuStrip.ResumeLayout(false);
            this.designSurfaceContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

/*
 * Shows the components of a form designer as an owner-drawn tree and keeps the tree and the
 * designer in step. Setting FormDesignerControl hooks the designer's events. Each reload clears
 * the tree and rebuilds it from the host: first the root component and its children, then any tray
 * components. Name and collection changes reload at once, while add and remove events reload later
 * through BeginInvoke. The nodesByComponents map carries selection both ways, and
 * expandedComponents carries the expansion state across reloads. Moves and renames go through the
 * designer host, and the painter handles drawing, hit tests and drop markers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Veldevik.Common;
using Veldevik.Common.Controls.TreeView;
using Veldevik.FormDesigner.WinForms.Outline;
using Veldevik.FormDesigner.WinForms.Outline.DragAndDrop;

namespace Veldevik.FormDesigner.WinForms
{
    [ToolboxBitmap(typeof(FormDesignerControl), "Images.OutlineControl.Icon.bmp")]
    [DesignerCategory("Code")]
    public class OutlineControl
        : Control, IOutlineControl
    {
        private const OutlineControlTypeNameDisplayStyle TypeNameDisplayStyleDefaultValue = OutlineControlTypeNameDisplayStyle.Short;

        /// <summary>
        /// Every node's Tag holds its IComponent, and other members cast the Tag back to a
        /// component or a Control.
        /// </summary>
        private CustomLabelTreeView treeView;
        private OutlineContextMenu contextMenu;
        private IFormDesignerControl formDesignerControl;
        private IOutlineControlPainter painter;
        private IToolboxControl toolbox;
        /// <summary>
        /// Nesting depth of BeginUpdate calls; while it is above zero, ReloadNodes and
        /// ReloadNodesDeferred return at once.
        /// </summary>
        private int beginUpdateCount;
        private TreeViewDragAndDropManager treeViewDragAndDropManager;
        private OutlineControlDragAndDropService dragAndDropService;
        /// <summary>
        /// Bitmap per component type looked up from the toolbox. A null result is cached too, so a
        /// type with no tool is never searched again until Toolbox changes.
        /// </summary>
        private readonly Dictionary<Type, Image> componentImagesCache = new();
        private OutlineControlTypeNameDisplayStyle typeNameDisplayStyle = OutlineControlTypeNameDisplayStyle.Short;
        /// <summary>
        /// Filled by AddNode during a reload and cleared at the start of the next one. Add throws
        /// on a duplicate key, so a component may appear only once in a build.
        /// </summary>
        private Dictionary<IComponent, TreeNode> nodesByComponents = [];
        /// <summary>
        /// Components whose nodes should be expanded after a reload; kept up to date by the
        /// AfterExpand and AfterCollapse handlers and by collection-member changes.
        /// </summary>
        private HashSet<IComponent> expandedComponents = [];

        public OutlineControl()
        {
            // The default painter goes through the Painter setter, so ApplyPainter runs and sets
            // the colors and font.
            InitializeControls();
            SetDefaultPainter();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IOutlineControlPainter Painter
        {
            get
            {
                return painter;
            }

            // Assigning the current painter again does nothing; null throws ArgumentNullException
            // with no parameter name.
            set
            {
                if (painter == value)
                    return;
                if (value == null)
                    throw new ArgumentNullException();
                painter = value;
                ApplyPainter();
            }
        }

        [Category("Behavior")]
        [DefaultValue(null)]
        public IFormDesignerControl FormDesignerControl
        {
            get
            {
                return formDesignerControl;
            }

            // Moves the five event subscriptions from the old designer to the new one and then
            // does a full reload. Expansion is not preserved, so the new tree ends fully expanded;
            // null just leaves the tree empty.
            set
            {
                if (formDesignerControl == value)
                    return;
                if (formDesignerControl != null)
                {
                    formDesignerControl.SelectionChanged -= FormDesignerControl_SelectionChanged;
                    formDesignerControl.DesignerHostChanged -= FormDesignerControl_DesignerHostChanged;
                    formDesignerControl.ComponentAdded -= FormDesignerControl_ComponentAdded;
                    formDesignerControl.ComponentRemoved -= FormDesignerControl_ComponentRemoved;
                    formDesignerControl.ComponentChanged -= FormDesignerControl_ComponentChanged;
                }

                formDesignerControl = value;

                if (formDesignerControl != null)
                {
                    formDesignerControl.SelectionChanged += FormDesignerControl_SelectionChanged;
                    formDesignerControl.DesignerHostChanged += FormDesignerControl_DesignerHostChanged;
                    formDesignerControl.ComponentAdded += FormDesignerControl_ComponentAdded;
                    formDesignerControl.ComponentRemoved += FormDesignerControl_ComponentRemoved;
                    formDesignerControl.ComponentChanged += FormDesignerControl_ComponentChanged;
                }

                ReloadNodes(false);
            }
        }

        [Category("Behavior")]
        [DefaultValue(null)]
        public IToolboxControl Toolbox
        {
            get
            {
                return toolbox;
            }

            // Only the image cache is cleared; nodes pick up the new images at their next paint.
            set
            {
                if (toolbox == value)
                    return;
                toolbox = value;
                componentImagesCache.Clear();
            }
        }

        [Browsable(false)]
        public TreeView TreeView
        {
            get
            {
                return treeView;
            }
        }

        [DefaultValue(OutlineControlTypeNameDisplayStyle.Short)]
        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public OutlineControlTypeNameDisplayStyle TypeNameDisplayStyle
        {
            get
            {
                return typeNameDisplayStyle;
            }

            // Reloads while keeping expansion so that every node text shows the new type-name
            // form.
            set
            {
                if (typeNameDisplayStyle == value)
                    return;
                typeNameDisplayStyle = value;
                ReloadNodes(true);
            }
        }

        private bool UpdateInProgress
        {
            get { return beginUpdateCount > 0; }
        }

        public void ShowRenameSelectedNodeUI()
        {
            if (TreeView != null && TreeView.SelectedNode != null)
                treeView.BeginEdit();
        }

        /// <summary>
        /// True only when the next visible node sits on the same level. For example, if the
        /// selected node is expanded, its first child is next at Level + 1, so the result is false.
        /// </summary>
        public bool CanMoveDown()
        {
            if (treeView.SelectedNode != null)
            {
                var level = treeView.SelectedNode.Level;
                return treeView.SelectedNode.NextVisibleNode != null && treeView.SelectedNode.NextVisibleNode.Level == level;
            }

            return false;
        }

        public bool CanMoveUp()
        {
            if (treeView.SelectedNode != null)
            {
                var level = treeView.SelectedNode.Level;
                return treeView.SelectedNode.PrevVisibleNode != null && treeView.SelectedNode.PrevVisibleNode.Level == level;
            }

            return false;
        }

        /// <summary>
        /// The target container is the next sibling node, and the designer rules must allow it to
        /// parent the selected control.
        /// </summary>
        public bool CanMoveIn()
        {
            if (treeView.SelectedNode != null)
            {
                var node = treeView.SelectedNode;
                var child = GetControlFromNode(node);
                var parent = GetNextContainer(node);
                return parent != null && CanParentControl(child, parent);
            }

            return false;
        }

        /// <summary>
        /// The target is the grandparent node's control. Nodes at root level or directly under the
        /// root yield null and so return false.
        /// </summary>
        public bool CanMoveOut()
        {
            if (treeView.SelectedNode != null)
            {
                var node = treeView.SelectedNode;
                var child = GetControlFromNode(node);
                var index = -1;
                var parent = GetParentOfContainer(node, out index);
                return parent != null && CanParentControl(child, parent);
            }

            return false;
        }

        /// <summary>
        /// Moves within the same parent to Index + 1; no CanMoveDown check is made here.
        /// </summary>
        public void MoveDown()
        {
            MoveControl(treeView.SelectedNode, true);
        }

        public void MoveUp()
        {
            MoveControl(treeView.SelectedNode, false);
        }

        /// <summary>
        /// The control goes in at index 0 of the next sibling's control, but only if that sibling
        /// can parent it.
        /// </summary>
        public void MoveIn()
        {
            if (treeView.SelectedNode != null)
            {
                var node = treeView.SelectedNode;
                var controlToMove = GetControlFromNode(node);
                var newParent = GetNextContainer(node);
                if (newParent != null && CanParentControl(controlToMove, newParent))
                    MoveControl(controlToMove, newParent, 0);
            }
        }

        /// <summary>
        /// The control takes the old parent's index in the grandparent. Example: a button inside a
        /// panel that is child 2 of the form is moved to the form at index 2.
        /// </summary>
        public void MoveOut()
        {
            if (treeView.SelectedNode != null)
            {
                var node = treeView.SelectedNode;
                var controlToMove = GetControlFromNode(node);
                var index = -1;
                var newParent = GetParentOfContainer(node, out index);
                if (newParent != null && CanParentControl(controlToMove, newParent))
                    MoveControl(controlToMove, newParent, index);
            }
        }

        /// <summary>
        /// Calls nest: Begin, Begin, End leaves the count at 1 with no reload, and the second End
        /// brings it to 0 and reloads once.
        /// </summary>
        public void BeginUpdate()
        {
            beginUpdateCount += 1;
        }

        /// <summary>
        /// An EndUpdate with no matching BeginUpdate is ignored, so the count never drops below
        /// zero. The final reload keeps the expanded nodes.
        /// </summary>
        public void EndUpdate()
        {
            if (!UpdateInProgress)
                return;
            if (--beginUpdateCount == 0)
                ReloadNodes(true);
        }

        /// <summary>
        /// Builds the menu on first use and then reuses it, showing it at the mouse position in
        /// screen coordinates.
        /// </summary>
        protected virtual void ShowContextMenu()
        {
            if (contextMenu == null)
                contextMenu = CreateContextMenu();
            contextMenu.ShowContextMenu(MousePosition);
        }

        protected virtual OutlineContextMenu CreateContextMenu()
        {
            return new OutlineContextMenu(this);
        }

        protected virtual IOutlineControlPainter CreateDefaultPainter()
        {
            return new VisualStudioOutlineControlPainter();
        }

        protected virtual TreeNode CreateTreeNode(IComponent component)
        {
            TreeNode treeNode = new TreeNode(GetNodeText(component));
            treeNode.Tag = component;
            return treeNode;
        }

        /// <summary>
        /// Name, a space, then the type name, e.g. "button1 Button" with the Short style; the None
        /// style gives only "button1".
        /// </summary>
        protected virtual string GetNodeText(IComponent component)
        {
            var name = GetComponentName(component);
            var typeName = GetComponentTypeName(component);
            return name + (string.IsNullOrEmpty(typeName) ? string.Empty : " " + typeName);
        }

        /// <summary>
        /// Keeps the text before the first ':' as the name, so "button1:Foo" becomes "button1" plus
        /// the current type name.
        /// </summary>
        protected virtual string GetNodeText(IComponent component, string label)
        {
            string[] texts = label.Split(new char[1] { ':' }, 2);
            var name = texts.Length > 0 ? texts[0] : label;
            var typeName = GetComponentTypeName(component);
            return name + (string.IsNullOrEmpty(typeName) ? string.Empty : " " + typeName);
        }

        /// <summary>
        /// Needs a sited component; CreateChildNodes skips unsited children, so nodes only ever
        /// hold sited components.
        /// </summary>
        protected virtual string GetComponentName(IComponent component)
        {
            return component.Site.Name;
        }

        /// <summary>
        /// Renames inside a host transaction and reports the Name property change with the old and
        /// new values so change listeners see it. If Commit is not reached, disposing the
        /// transaction cancels it.
        /// </summary>
        protected virtual void SetComponentName(IComponent component, string name)
        {
            var oldName = component.Site.Name;

            var host = FormDesignerControl.DesignerHost;
            using var transaction = host.Resolve<IDesignerHost>().CreateTransaction("Rename component");
            component.Site.Name = name;
            host.Resolve<IComponentChangeService>().OnComponentChanged(component, TypeDescriptor.GetProperties(component)["Name"], oldName, name);
            transaction.Commit();
        }

        /// <summary>
        /// A value outside the three known styles throws a plain Exception.
        /// </summary>
        protected virtual string GetComponentTypeName(IComponent component)
        {
            switch (TypeNameDisplayStyle)
            {
                case OutlineControlTypeNameDisplayStyle.None:
                    return string.Empty;

                case OutlineControlTypeNameDisplayStyle.Short:
                    return component.GetType().Name;

                case OutlineControlTypeNameDisplayStyle.Full:
                    return component.GetType().FullName;
            }

            throw new Exception();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Setting the property to null unhooks all designer events before the base
                // dispose.
                FormDesignerControl = null;
                Utilities.Dispose(ref treeViewDragAndDropManager);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A Control returns a snapshot of its Controls collection. Other components ask the host
        /// for an ITreeDesigner and return its children's distinct components, or an empty sequence
        /// when there is none.
        /// </summary>
        protected virtual IEnumerable<IComponent> GetChildComponents(IComponent parentComponent)
        {
            return parentComponent switch
            {
                Control control => [.. control.Controls.Cast<IComponent>()],

                _ => formDesignerControl.DesignerHost.GetDesigner(parentComponent) is ITreeDesigner treeDesigner ? [.. treeDesigner.Children.Cast<IDesigner>().Select(x => x.Component).Distinct()] : Enumerable.Empty<IComponent>(),
            };
        }

        /// <summary>
        /// Returns false when no designer or host is attached, which disables MoveIn and MoveOut.
        /// </summary>
        private bool CanParentControl(Control child, Control parent)
        {
            var designerHost = FormDesignerControl?.DesignerHost;
            if (designerHost == null)
                return false;
            return ParentControlDesignerHelper.CanParent(designerHost.Resolve<IDesignerHost>(), child, parent);
        }

        /// <summary>
        /// Finds the toolbox item whose TypeName equals the component type's full name and uses its
        /// bitmap. The result is cached per type, including null.
        /// </summary>
        private Image GetComponentImage(IComponent component)
        {
            var type = component.GetType();

            if (!componentImagesCache.TryGetValue(type, out var image))
            {
                if (toolbox != null)
                {
                    var result = toolbox.GetAllTools().Cast<ToolboxItem>().FirstOrDefault(x => x.TypeName == type.FullName);
                    image = result?.Bitmap;
                }

                componentImagesCache.Add(type, image);
            }

            return image;
        }

        /// <summary>
        /// At design time only Refresh runs, and BackColor and Font keep their values.
        /// </summary>
        private void ApplyPainter()
        {
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                BackColor = painter.BackgroundColor;
                Font = painter.Font;
            }

            Refresh();
        }

        private void SetDefaultPainter()
        {
            Painter = CreateDefaultPainter();
        }

        /// <summary>
        /// Only non-Control additions reload the tree here, and the reload is deferred.
        /// </summary>
        private void FormDesignerControl_ComponentAdded(object sender, ComponentEventArgs e)
        {
            if (!(e.Component is Control))
                ReloadNodesDeferred();
        }

        /// <summary>
        /// Changes with no member are ignored. A Name change reloads so the node texts update. A
        /// change to Controls, Items or DropDownItems first marks the owner as expanded so its new
        /// children show after the reload.
        /// </summary>
        private void FormDesignerControl_ComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            if (e.Member == null)
                return;

            var memberName = e.Member.Name;
            var isControlsPropertyChanged = memberName == "Controls" || memberName == "Items" || memberName == "DropDownItems";
            var reloadNodes = memberName == "Name" || isControlsPropertyChanged;
            if (reloadNodes)
            {
                if (isControlsPropertyChanged)
                    expandedComponents.Add((IComponent)e.Component);
                ReloadNodes(true);
            }
        }

        private void FormDesignerControl_DesignerHostChanged(object sender, EventArgs e)
        {
            ReloadNodes(false);
        }

        private void FormDesignerControl_ComponentRemoved(object sender, ComponentEventArgs e)
        {
            ReloadNodesDeferred();
        }

        /// <summary>
        /// Checked when queued; ReloadNodes checks UpdateInProgress again when the queued call
        /// runs.
        /// </summary>
        private void ReloadNodesDeferred()
        {
            if (UpdateInProgress)
                return;
            PerformActionDeferred(() => ReloadNodes(true));
        }

        /// <summary>
        /// BeginInvoke queues the action on the designer control's message loop, so the reload runs
        /// after the current event handling returns. It requires the designer to be a Control with
        /// a handle.
        /// </summary>
        private void PerformActionDeferred(Action action)
        {
            ((Control)formDesignerControl).BeginInvoke(action);
        }

        private void FormDesignerControl_SelectionChanged(object sender, EventArgs e)
        {
            UpdateSelectionFromDesigner();
        }

        /// <summary>
        /// A selection that has no node, such as an unsited component, leaves the tree selection
        /// unchanged.
        /// </summary>
        private void UpdateSelectionFromDesigner()
        {
            var primarySelectedObject = formDesignerControl.PrimarySelection;
            if (primarySelectedObject == null)
                treeView.SelectedNode = null;
            else if (nodesByComponents.ContainsKey(primarySelectedObject))
                treeView.SelectedNode = nodesByComponents[primarySelectedObject];
        }

        /// <summary>
        /// Builds the subtree depth first. An unsited child is skipped along with its whole
        /// subtree.
        /// </summary>
        private void CreateChildNodes(TreeNode treeNode, IComponent component)
        {
            foreach (IComponent childComponent in GetChildComponents(component))
            {
                if (childComponent.Site == null)
                    continue;

                TreeNode childTreeNode = CreateTreeNode(childComponent);
                AddNode(treeNode.Nodes, childTreeNode, childComponent);
                CreateChildNodes(childTreeNode, childComponent);
            }
        }

        /// <summary>
        /// Always rebuilds the whole tree. With preserveExpanded false, the remembered expansion is
        /// dropped and everything is expanded.
        /// </summary>
        private void ReloadNodes(bool preserveExpanded)
        {
            if (UpdateInProgress)
                return;

            if (!preserveExpanded)
                expandedComponents.Clear();

            treeView.BeginUpdate();
            try
            {
                treeView.Nodes.Clear();
                nodesByComponents.Clear();

                // The early return still reaches the finally block, so treeView.EndUpdate always
                // balances BeginUpdate.
                var designer = formDesignerControl;
                if (designer == null)
                    return;

                AddRootNodes(designer);

                if (preserveExpanded)
                {
                    // Components that no longer have a node are skipped but stay in the set.
                    foreach (var component in expandedComponents)
                    {
                        if (nodesByComponents.ContainsKey(component))
                            nodesByComponents[component].Expand();
                    }
                }
                else
                    treeView.ExpandAll();
            }
            finally
            {
                treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Adds the root first, so the ContainsKey check stops a tray component from being added
        /// twice. Without a ComponentTray service, non-visual components are not listed.
        /// </summary>
        private void AddRootNodes(IFormDesignerControl designer)
        {
            if (designer.DesignerHost == null)
                return;
            var rootComponent = designer.DesignerHost.RootComponent;
            if (rootComponent != null)
                AddRootNode(rootComponent);

            var componentTray = designer.DesignerHost.TryResolve<ComponentTray>();
            if (componentTray == null)
                return;
            foreach (IComponent component in designer.DesignerHost.Container.Components)
            {
                if (!nodesByComponents.ContainsKey(component) && componentTray.IsTrayComponent(component))
                    AddRootNode(component);
            }
        }

        private void AddRootNode(IComponent root)
        {
            TreeNode treeNode = CreateTreeNode(root);
            AddNode(treeView.Nodes, treeNode, root);
            CreateChildNodes(treeNode, root);
        }

        /// <summary>
        /// Every node must pass through here so that selection, rename and expansion can find it by
        /// component.
        /// </summary>
        private void AddNode(TreeNodeCollection collection, TreeNode node, IComponent component)
        {
            collection.Add(node);
            nodesByComponents.Add(component, node);
        }

        private void InitializeControls()
        {
            // Owner drawing and part hit testing hand all node painting and expand-button
            // detection to the painter.
            treeView = new CustomLabelTreeView
            {
                Dock = DockStyle.Fill,
                FullRowSelect = true,
                HideSelection = false,
                ShowLines = false,
                DrawMode = TreeViewDrawMode.OwnerDrawAll,
                NodePartHitTestEnabled = true
            };
            treeView.MouseUp += TreeView_MouseUp;

            // The service asks for the current host on each call, so it follows later
            // FormDesignerControl changes.
            dragAndDropService = new OutlineControlDragAndDropService(() => FormDesignerControl?.DesignerHost);
            treeViewDragAndDropManager = new TreeViewDragAndDropManager(treeView, dragAndDropService)
            {
                DragAndDropEnabled = true
            };
            treeViewDragAndDropManager.CustomDropMarkerNodeBoundsRequired += TreeViewDragAndDropManager_CustomDropMarkerNodeBoundsRequired;

            treeView.AfterSelect += (o, e) =>
            {
                var treeNode = treeView.SelectedNode;
                // Pushes the tree selection into the designer as a single selected component, or
                // clears it when no node is selected.
                formDesignerControl.SelectedComponents = treeNode == null ? null : new IComponent[] { (IComponent)treeNode.Tag };
            };

            treeView.AfterExpand += (o, e) =>
            {
                expandedComponents.Add((IComponent)e.Node.Tag);
            };

            treeView.AfterCollapse += (o, e) =>
            {
                expandedComponents.Remove((IComponent)e.Node.Tag);
            };

            treeView.DrawNode += TreeView_DrawNode;
            treeView.NodePartHitTest += TreeView_NodePartHitTest;
            treeView.BeforeLabelEdit += TreeView_BeforeLabelEdit;
            treeView.AfterLabelEdit += TreeView_AfterLabelEdit;
            Controls.Add(treeView);
        }

        /// <summary>
        /// Replaces the selected node's text with the bare component name, so the editor shows no
        /// type name.
        /// </summary>
        private void TreeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            var selectedNode = TreeView.SelectedNode;
            var component = nodesByComponents.FirstOrDefault(x => x.Value == e.Node).Key;
            if (component != null)
                selectedNode.Text = GetComponentName(component);
        }

        /// <summary>
        /// An empty label cancels the edit. Otherwise the first space-separated word becomes the
        /// name, e.g. "okButton Button" gives "okButton". When it differs, the component is renamed
        /// and the node text is rebuilt from the component, not from the typed label.
        /// </summary>
        private void TreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            var selectedNode = TreeView.SelectedNode;
            if (string.IsNullOrEmpty(e.Label))
            {
                e.CancelEdit = true;
                return;
            }

            var component = nodesByComponents.FirstOrDefault(x => x.Value == e.Node).Key;
            if (component != null)
            {
                var texts = e.Label.Split(new char[] { ' ' }, 2);
                var name = texts.Length > 0 ? texts[0] : e.Label;
                if (string.Compare(GetComponentName(component), name) != 0)
                {
                    e.CancelEdit = true;
                    SetComponentName(component, name);
                    e.Node.Text = GetNodeText(component);
                    selectedNode.Text = e.Node.Text;
                }
            }
        }

        private void TreeView_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                ShowContextMenu();
        }

        /// <summary>
        /// Returns the next sibling's control, or null for root nodes, the last child, or a sibling
        /// that is not a Control.
        /// </summary>
        private Control GetNextContainer(TreeNode node)
        {
            if (node != null && node.Parent != null && node.Parent.Nodes.Count > node.Index + 1)
            {
                var nextNode = node.Parent.Nodes[node.Index + 1];
                return GetControlFromNode(nextNode);
            }

            return null;
        }

        private Control GetParentOfContainer(TreeNode node)
        {
            var index = -1;
            return GetParentOfContainer(node, out index);
        }

        /// <summary>
        /// Returns null with index -1 unless the node has both a parent and a grandparent;
        /// otherwise index is the parent's position among its siblings.
        /// </summary>
        private Control GetParentOfContainer(TreeNode node, out int index)
        {
            index = -1;
            if (node != null && node.Parent != null)
            {
                var parent = GetControlFromNode(node.Parent);
                if (node.Parent.Parent != null)
                {
                    index = node.Parent.Index;
                    return GetControlFromNode(node.Parent.Parent);
                }
            }

            return null;
        }

        private Control GetControlFromNode(TreeNode node)
        {
            return node.Tag as Control;
        }

        /// <summary>
        /// Moves the node's control one place within its current parent; for a root node that
        /// parent is null.
        /// </summary>
        private void MoveControl(TreeNode node, bool down)
        {
            if (node != null)
            {
                var controlToMove = GetControlFromNode(node);
                var oldParent = node.Parent != null ? GetControlFromNode(node.Parent) : null;
                var oldIndex = nodesByComponents.FirstOrDefault(x => x.Value == node).Key;
                MoveControl(controlToMove, oldParent, down ? node.Index + 1 : node.Index - 1);
            }
        }

        private void MoveControl(Control controlToMove, Control newParent, int newIndex)
        {
            ParentControlDesignerHelper.MoveControlToParent(formDesignerControl.DesignerHost, controlToMove, newParent, newIndex);
        }

        /// <summary>
        /// The painter computes the marker in client coordinates, and the result is converted to
        /// screen coordinates for the drag manager.
        /// </summary>
        private void TreeViewDragAndDropManager_CustomDropMarkerNodeBoundsRequired(object sender, TreeViewDragAndDropManager.DropMarkerNodeBoundsRequiredEventArgs e)
        {
            e.NodeBounds = treeView.RectangleToScreen(Painter.GetNodeDropMarkerBounds(GetNodePaintData(e.Node, null, e.Node.Bounds), treeView.ClientRectangle.Width));
        }

        /// <summary>
        /// Only the painter's expand-button zone maps to NodeExpandButton; any other point counts
        /// as node content.
        /// </summary>
        private void TreeView_NodePartHitTest(object sender, NodePartHitTestEventArgs e)
        {
            var expandButton = Painter.NodeExpandButtonHitTest(e.Node.Level, e.LocationInNode);
            e.NodePart = expandButton == TreeNodePart.ExpandButton ? NodePart.NodeExpandButton : NodePart.NodeContent;
        }

        /// <summary>
        /// Graphics may be null, as in the drop-marker bounds calculation, which needs only layout
        /// data.
        /// </summary>
        private OutlineTreeNodePaintData GetNodePaintData(TreeNode node, Graphics graphics, Rectangle nodeBounds)
        {
            var component = (IComponent)node.Tag;
            return new OutlineTreeNodePaintData(
                graphics,
                nodeBounds,
                node.IsSelected,
                node.IsExpanded,
                node.IsEditing,
                component,
                node.Text,
                GetComponentImage(component),
                node.Level,
                node.Nodes.Count > 0);
        }

        private void TreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            Painter.PaintTreeNode(GetNodePaintData(e.Node, e.Graphics, e.Bounds));
        }

        /// <summary>
        /// Tree view that allows label editing only during an edit started by StartLabelEdit. It
        /// saves the node text at the start and raises BeforeLabelEdit itself, since its override
        /// does not call the base method. After an edit it always cancels the native change and
        /// leaves renaming to AfterLabelEdit handlers.
        /// </summary>
        public class CustomLabelTreeView : CustomDrawnTreeView
        {
            public CustomLabelTreeView()
                : base()
            {
                this.SetStyle(ControlStyles.EnableNotifyMessage, true);
            }

            /// <summary>
            /// Node text captured when StartLabelEdit begins an edit.
            /// </summary>
            private string viewedLabel;

            public void BeginEdit()
            {
                StartLabelEdit();
            }

            /// <summary>
            /// The order matters: the text is saved, BeforeLabelEdit handlers run, and only then
            /// are LabelEdit enabled and the edit box opened.
            /// </summary>
            public void StartLabelEdit()
            {
                var treeNode = this.SelectedNode;
                viewedLabel = treeNode.Text;
                var e = new NodeLabelEditEventArgs(treeNode);
                base.OnBeforeLabelEdit(e);
                LabelEdit = true;
                treeNode.BeginEdit();
            }

            protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
            {
                // Writes the saved text back to the selected node without raising the event.
                SelectedNode.Text = viewedLabel;
            }

            /// <summary>
            /// LabelEdit is turned off and CancelEdit is set before the handlers run, so the typed
            /// text is never applied directly. A null label, meaning the edit was abandoned, raises
            /// no AfterLabelEdit.
            /// </summary>
            protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
            {
                LabelEdit = false;
                e.CancelEdit = true;
                if (e.Label == null)
                    return;
                base.OnAfterLabelEdit(e);
            }
        }
    }
}

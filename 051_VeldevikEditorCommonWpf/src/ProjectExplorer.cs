/*
 * Builds a WPF TreeView of a project's files: a root node for the project, folder nodes from each
 * file's path relative to the project directory, and file nodes with icons chosen by extension.
 * UpdateExplorer stores the project and its default extension, then BuildSyntaxTree records the
 * expanded, selected and top node paths, clears the tree, rebuilds it and restores that state in a
 * finally block. Files are sorted so a form's code file comes before its resource and designer
 * files. Those files are then nested under it and tagged with FormNodeData, while the form node
 * itself becomes a Design-mode node with a Code-mode child. Nodes are matched across rebuilds by
 * dot-joined header paths, not by object references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Veldevik.Common;
using Veldevik.Common.Projects;

namespace Veldevik.Editor.Common.Wpf
{
    /// <summary>
    /// Provides project explorer tree.
    /// </summary>
	public class ProjectExplorer
	{
        /// <summary>
        /// Holds project.
        /// </summary>
		protected Project project;

        /// <summary>
        /// Tree that receives the nodes; while it is null, UpdateExplorer does nothing, and the
        /// refresh methods read its Items, SelectedItem and containers directly.
        /// </summary>
        private TreeView explorer;
		/// <summary>
		/// Cache of shell icons keyed by extension as Path.GetExtension returns it, such as ".pdf";
		/// it persists across rebuilds, and keys are case-sensitive, so ".PDF" is looked up
		/// separately.
		/// </summary>
		private IDictionary<string, System.Drawing.Icon> standardIcons = new Dictionary<string, System.Drawing.Icon>();

        /// <summary>
        /// Gets or sets visual tree control.
        /// </summary>
        public TreeView ExplorerTree
		{
			get
			{
				return explorer;
			}

			set
			{
				explorer = value;
			}
		}

        /// <summary>
        /// Holds default extension for the project's language.
        /// </summary>
        protected string langExt = string.Empty;

        /// <summary>
        /// Holds base directory.
        /// </summary>
        protected string baseDir = string.Empty;

        /// <summary>
        /// Gets full name of the file of the node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
		public static string GetFileNameFromNode(TreeViewItem node)
        {
            // Form nodes carry a FormNodeData whose FileName is returned, and plain file nodes
            // carry the path string itself; any other Tag, such as the Project on the root node,
            // yields null.
            var tag = node.Tag;
            string fileName = null;
            FormNodeData nodeData = tag as FormNodeData;
            if (nodeData != null)
            {
                fileName = nodeData.FileName;
            }
            else
            {
                fileName = tag as string;
            }

            return fileName;
		}

        /// <summary>
        /// Updates content of the explorer tree.
        /// </summary>
        /// <param name="project"></param>
        public virtual void UpdateExplorer(Project project)
		{
			// Without a tree nothing is stored either, so the project must be passed again after
			// ExplorerTree is set.
			if (explorer == null)
			{
				return;
			}

			this.project = project;
			// GetImageIndex compares this value with "cs" and the matching code puts a dot before
			// it, so it is expected without one; a null project leaves it empty and the rebuild
			// then only clears the tree.
			langExt = project != null ? project.DefaultExtension : string.Empty;
			BuildSyntaxTree(explorer);
        }

        /// <summary>
        /// Gets project image icon.
        /// </summary>
        /// <returns></returns>
        protected virtual string GetProjectImage()
        {
            // Override to show a different root icon; CreateNewNode resolves the name under the
            // relative Images/ folder.
            return "CS_ProjectSENode_16x.png";
        }

        /// <summary>
        /// Builds syntax tree.
        /// </summary>
        /// <param name="treeView"></param>
        protected virtual void BuildSyntaxTree(TreeView treeView)
        {
            // The list gathers header paths of expanded nodes. BeforeRefresh must read them from
            // the old nodes before Items.Clear discards them, and AfterRefresh in the finally
            // block restores them even if the rebuild throws.
            IList<string> list = new List<string>();
            BeforeRefresh(list);
            try
            {
                treeView.Items.Clear();

                if (project != null)
                {
                    // The trailing "/" makes the Uri treat this as a directory, e.g.
                    // "C:\Proj\App.csproj" gives "C:\Proj/"; without it MakeRelativeUri would
                    // treat the last segment as a file name.
                    baseDir = Path.GetDirectoryName(project.ProjectFileName);
                    if (!string.IsNullOrEmpty(baseDir))
                    {
                        baseDir += "/";
                    }

                    // The "*" marks unsaved changes; GetFullPath and CreateNewNode strip it, so
                    // the root's path and Name stay the same whether or not the project is
                    // modified.
                    string name = project.IsModified ? project.ProjectName + "*" : project.ProjectName;

                    // An empty path puts the root directly into the tree's Items, with no folder
                    // nodes.
                    var projectNode = BuildNode(treeView.Items, string.Empty, name, GetProjectImage());

                    // Tagging the root with the Project makes GetFileNameFromNode return null for
                    // it.
                    projectNode.Tag = project;
                    BuildSyntaxTree(projectNode);
                }
            }
            finally
            {
                AfterRefresh(list);
            }
        }

        /// <summary>
        /// Builds syntax tree.
        /// </summary>
        /// <param name="root"></param>
        protected virtual void BuildSyntaxTree(TreeViewItem root)
        {
            // Sorting orders files with the same base name as Form1.cs, Form1.resx, then
            // Form1.Designer.cs, so the form's node already exists when BuildNode looks for a
            // parent for the other two.
            var files = project.Files.ToList();
            files.Sort(new FileComparer(langExt));
            foreach (string file in files)
            {
                string filename = Path.GetFileName(file);
                string imageName = GetImageIndex(filename);
                // The directory gets a trailing "/" so the Uri below sees it as a folder.
                string path = GetFilePath(file);
                string virtualPath = path;
                if (!string.IsNullOrEmpty(baseDir))
                {
                    // Worked example: baseDir "C:\Proj/" and path "C:\Proj\Forms/" give "Forms/",
                    // which BuildNode turns into a Forms folder; a file directly in C:\Proj gives
                    // an empty path and sits under the root. UnescapeDataString turns escapes such
                    // as "%20" back into spaces.
                    var baseUri = new Uri(baseDir);
                    var folderUri = new Uri(path);
                    var relUri = baseUri.MakeRelativeUri(folderUri);
                    virtualPath = System.Uri.UnescapeDataString(relUri.ToString());
                }

                // Files outside the project directory, e.g. "C:\Other/" giving "../Other/", get no
                // folders and are listed directly under the root.
                if (virtualPath.Contains("../"))
                {
                    virtualPath = string.Empty;
                }

                var itemNode = BuildNode(root.Items, virtualPath, filename, imageName, file);
                // BuildNode has already set a FormNodeData Tag on designer and resource nodes it
                // nested under a form; only the other nodes get the raw file path.
                if (itemNode.Tag == null)
                {
                    itemNode.Tag = file;
                }
            }
        }

        /// <summary>
        /// Builds explorer tree node.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="path"></param>
        /// <param name="nodeName"></param>
        /// <param name="imageName"></param>
        /// <returns></returns>
        protected virtual TreeViewItem BuildNode(ItemCollection nodes, string path, string nodeName, string imageName)
        {
            // With an empty file, TryGetIcon does nothing when no image name is given.
            return BuildNode(nodes, path, nodeName, imageName, string.Empty);   
        }

        /// <summary>
        /// Builds explorer tree node.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="path"></param>
        /// <param name="nodeName"></param>
        /// <param name="imageName"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        protected virtual TreeViewItem BuildNode(ItemCollection nodes, string path, string nodeName, string imageName, string file)
        {
            TreeViewItem node = null;
            if (path != string.Empty)
            {
                // Each segment, split on either slash, is resolved to an existing or new folder,
                // so "Forms/Sub/" gives Forms, then Sub inside it. The walk stops at the first
                // empty segment, such as the one after a trailing "/".
                string[] folders = path.Split(new[] { '\\', '/' });
                for (int i = 0; i < folders.Length; i++)
                {
                    if (folders[i] == string.Empty)
                    {
                        break;
                    }

                    nodes = GetFolder(nodes, folders[i]);
                }
            }

            node = CreateNewNode(nodeName, imageName);
            TreeViewItem parent = null;
            string newName = nodeName;
            // A resource or designer file is nested under the form whose header without extension
            // equals the derived base name. The || short-circuits, so IsDesignerNode runs only for
            // names that are not resources. If no such form is in the same folder, the node stays
            // a plain sibling.
            if (IsResourceNode(nodeName, ref newName) || IsDesignerNode(nodeName, ref newName))
            {
                parent = FindParentFormNode(nodes, newName);
                if (parent != null)
                {
                    nodes = parent.Items;
                    FormNodeData data = (FormNodeData)parent.Tag;
                    // The nested node reuses the form's FormId and points at its own file in the
                    // form's directory, opened as code; e.g. form file "C:\Proj\Form1.cs" and node
                    // "Form1.resx" give "C:\Proj\Form1.resx".
                    node.Tag = new FormNodeData(data.FormId, Path.Combine(Path.GetDirectoryName(data.FileName), nodeName), FormOpenMode.Code);
                }
            }

            nodes.Add(node);

            // Runs after the add, so a designer node already in this collection can be moved under
            // a newly added code file.
            ProcessDesignNode(nodes, node, nodeName);

            // Nodes that got no icon from GetImageIndex fall back to the file's associated shell
            // icon, except .xaml files, which stay without an image.
            if (string.IsNullOrEmpty(imageName) && !file.EndsWith(".xaml"))
            {
                TryGetIcon(node, file);
            }

            return node;
        }

        /// <summary>
        /// Before refreshing tree, notifies the collaps and expand state of the nodes.
        /// </summary>
        protected virtual void BeforeRefresh(IList<string> list, ItemCollection nodes)
        {
            // Only expanded nodes are recorded and descended into, so expansion inside a collapsed
            // subtree is not remembered.
            foreach (TreeViewItem node in nodes)
            {
                if (node.IsExpanded)
                {
                    list.Add(GetFullPath(node));
                    BeforeRefresh(list, node.Items);
                }
            }
        }

        /// <summary>
        /// Before refresh.
        /// </summary>
        /// <param name="list"></param>
        protected virtual void BeforeRefresh(IList<string> list)
        {
            // The container at index 0 is the first root node. It and the selected item are saved
            // as paths because the rebuild replaces the node objects.
            var top = explorer.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;

            topNode = top != null ? GetFullPath(top) : string.Empty;
            selectedNode = explorer.SelectedItem != null ? GetFullPath((TreeViewItem)explorer.SelectedItem) : string.Empty;
            list.Clear();
            BeforeRefresh(list, explorer.Items);
        }

        /// <summary>
        /// After refresh.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="nodes"></param>
        /// <param name="selNode"></param>
        /// <param name="treeNode"></param>
        protected virtual void AfterRefresh(IList<string> list, ItemCollection nodes, ref TreeViewItem selNode, ref TreeViewItem treeNode)
        {
            // Every node of the rebuilt tree is visited. The first node whose path equals the
            // saved selected or top path is returned through the ref arguments, and nodes whose
            // paths were saved as expanded are expanded again.
            foreach (TreeViewItem node in nodes)
            {
                string path = GetFullPath(node);
                if (selNode == null)
                {
                    if (path == selectedNode)
                    {
                        selNode = node;
                    }
                }

                if (treeNode == null)
                {
                    if (path == topNode)
                    {
                        treeNode = node;
                    }
                }

                if (list.Contains(GetFullPath(node)))
                {
                    node.IsExpanded = true;
                }

                AfterRefresh(list, node.Items, ref selNode, ref treeNode);
            }
        }

        /// <summary>
        /// After refresh.
        /// </summary>
        /// <param name="list"></param>
        protected virtual void AfterRefresh(IList<string> list)
        {
            // After saved expansion is restored, each root node is expanded whatever its previous
            // state; then the old selection is found and selected, and the former top node is
            // expanded.
            TreeViewItem treeNode = null;
            TreeViewItem selNode = null;
            AfterRefresh(list, explorer.Items, ref selNode, ref treeNode);
            foreach (TreeViewItem item in explorer.Items)
            {
                item.IsExpanded = true;
            }

            if (selNode != null)
            {
                ExpandAndSelectItem(explorer, selNode);
            }

            if (treeNode != null)
            {
                treeNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Gets image name of the tree node by the file extension.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        protected virtual string GetImageIndex(string fileName)
        {
            // Checks run in order, so the "Designer.{ext}" test comes before the plain ".{ext}"
            // test and Form1.Designer.cs gets the generated-file icon rather than the code icon.
            // An empty result makes BuildNode fall back to the shell icon.
            if (IsImageFile(fileName))
            {
                return "Image_16x.png";
            }

            if (fileName.EndsWith(".txt"))
            {
                return "TextFile_16x.png";
            }

            if (fileName.EndsWith(".settings"))
            {
                return "SettingsFile_16x.png";
            }

            if (fileName.EndsWith(".config"))
            {
                return "ConfigurationFile_16x.png";
            }

            if (fileName.EndsWith(string.Format("Designer.{0}", langExt)))
            {
                return "GenerateFile_16x.png";
            }

            if (fileName.EndsWith(string.Format(".{0}", langExt)))
            {
                // Any language extension other than "cs", e.g. "vb", gets the VB icon.
                if (langExt.Equals("cs"))
                {
                    return "CS_16x.png";
                }

                return "VB_16x.png";
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets whether the nodeName is resource node.
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        protected virtual bool IsResourceNode(string nodeName, ref string newName)
        {
            // The base name drops .resx and, if a dot remains, one more extension, so both
            // "Form1.resx" and "Form1.de.resx" map to "Form1".
            if (nodeName.EndsWith(".resx"))
            {
                newName = Path.GetFileNameWithoutExtension(nodeName);
                if (newName.Contains("."))
                {
                    newName = Path.GetFileNameWithoutExtension(newName);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets whether the nodeName is designer node.
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        protected virtual bool IsDesignerNode(string nodeName, ref string newName)
        {
            // With langExt "cs", "Form1.Designer.cs" yields "Form1"; the match is case-sensitive,
            // so "Form1.designer.cs" is not treated as a designer node.
            string pattern = string.Format(".Designer.{0}", langExt);
            if (nodeName.EndsWith(pattern))
            {
                newName = nodeName.Replace(pattern, string.Empty);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets path of the file.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        protected virtual string GetFilePath(string file)
        {
            // Appends "/" to the directory, e.g. "C:\Proj\Forms\Main.cs" gives "C:\Proj\Forms/"; a
            // file with no directory part gives an empty string.
            string path = Path.GetDirectoryName(file);
            if (path != string.Empty)
            {
                path = path + "/";
            }

            return path;
        }

        /// <summary>
        /// Creates a new node.
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="imageName"></param>
        /// <returns></returns>
        protected virtual TreeViewItem CreateNewNode(string nodeName, string imageName)
        {
            TreeViewItem node = new TreeViewItem();
            node.Header = nodeName;

            // Header keeps the display text, while Name must be a valid element name. Dots,
            // spaces, plus signs, asterisks and hashes are dropped and anything after a comma is
            // cut, e.g. "Main Form.cs" gives "MainFormcs" and "3D.png" ends as "_3Dpng".
            nodeName = nodeName.Replace(".", string.Empty).Replace(" ", string.Empty)
                .Replace("+", string.Empty).Replace("*", string.Empty).Replace("#", string.Empty);
            if (nodeName.Contains(","))
            {
                nodeName = nodeName.Substring(0, nodeName.IndexOf(','));
            }

            // Any other character that Name rejects is removed, and a leading digit gets "_".
            nodeName = new string(nodeName.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
            if (nodeName.Length > 0 && char.IsDigit(nodeName[0]))
            {
                nodeName = "_" + nodeName;
            }

            node.Name = nodeName;
            if (imageName != string.Empty)
            {
                // The icon is stored in DataContext as a BitmapImage from a relative Images/ URI;
                // an empty name leaves DataContext unset for the shell-icon fallback.
                node.DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", imageName), UriKind.Relative));
            }

            return node;
        }

        /// <summary>
        /// Returns child's item collection recursively.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="folderName"></param>
        /// <returns></returns>
        protected virtual ItemCollection GetFolder(ItemCollection nodes, string folderName)
        {
            // Folders are matched by exact header text, so all files in one folder share a single
            // folder node.
            TreeViewItem existingFolder = FindNode(nodes, folderName);
            if (existingFolder != null)
            {
                return existingFolder.Items;
            }

            TreeViewItem node = CreateNewNode(folderName, FolderIcon(folderName));

            // Properties keeps its own icon and gets no expand or collapse handlers; other folders
            // swap between open and closed folder images.
            if (!folderName.Equals("Properties"))
            {
                node.Expanded += FolderNode_Expanded;
                node.Collapsed += FolderNode_Collapsed;
            }

            nodes.Add(node);
            node.Tag = "FoderNode";

            return node.Items;
        }

        /// <summary>
        /// Find node by specified name.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        protected virtual TreeViewItem FindNode(ItemCollection nodes, string nodeName)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                // Header is cast to string, so this relies on the string headers set by
                // CreateNewNode; the comparison is ordinal and case-sensitive.
                if (nodes[i] is TreeViewItem && (string)((TreeViewItem)nodes[i]).Header == nodeName)
                {
                    return (TreeViewItem)nodes[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Find node by specified name.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        protected virtual TreeViewItem FindParentFormNode(ItemCollection nodes, string nodeName)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                // Each item is cast to TreeViewItem, and only the first header whose name without
                // extension equals nodeName is used.
                var node = (TreeViewItem)nodes[i];
                if (node != null)
                {
                    string value = Path.GetFileNameWithoutExtension((string)node.Header);
                    if (value.Equals(nodeName))
                    {
                        // The matched node gets the form icon each time a resource or designer
                        // file is attached to it.
                        node.DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "WindowsForm_16x.png"), UriKind.Relative));
                        string fileName = node.Tag as string;

                        // A string Tag means the node is still a plain file. On the first match it
                        // becomes a Design-mode form node and gains a Code-mode child for the same
                        // file, with the file name passed for the first two FormNodeData
                        // arguments. Later matches find FormNodeData and skip this, so the child
                        // is added once.
                        if (fileName != null)
                        {
                            if (node.Items.Count == 0)
                            {
                                TreeViewItem child = CreateNewNode(nodeName, GetImageIndex(fileName));
                                node.Items.Add(child);
                                child.Tag = new FormNodeData(fileName, fileName, FormOpenMode.Code);
                            }

                            node.Tag = new FormNodeData(fileName, fileName, FormOpenMode.Design);
                        }

                        return node;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Process tree nodes that represents form design files.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="node"></param>
        /// <param name="nodeName"></param>
        protected virtual void ProcessDesignNode(ItemCollection nodes, TreeViewItem node, string nodeName)
        {
            // For a code file such as "Form1.cs" with langExt "cs", a sibling "Form1.Designer.cs"
            // already present is removed from its current parent and moved under this node. The
            // removal is needed because an element can have only one logical parent.
            if (nodeName.EndsWith(langExt) && !nodeName.Contains("Designer"))
            {
                string rootName = Path.GetFileNameWithoutExtension(nodeName);
                TreeViewItem designNode = FindNode(nodes, string.Format("{0}.Designer.{1}", rootName, langExt));
                if (designNode != null)
                {
                    var becameNode = ItemsControl.ItemsControlFromItemContainer(designNode);
                    if (becameNode != null)
                    {
                        becameNode.Items.Remove(designNode);
                    }

                    node.Items.Add(designNode);
                }
            }
        }

        /// <summary>
        /// Try get icon for the item from file name extension.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="file"></param>
        protected virtual void TryGetIcon(TreeViewItem node, string file)
        {
            // Icons are cached per extension. When the extension is not cached and the file does
            // not exist, nothing is cached and the node keeps no image, so a later build tries
            // again.
            if (!string.IsNullOrEmpty(file))
            {
                string ext = Path.GetExtension(file);
                System.Drawing.Icon icon = null;
                if (!standardIcons.TryGetValue(ext, out icon) && File.Exists(file))
                {
                    icon = System.Drawing.Icon.ExtractAssociatedIcon(file);
                    standardIcons.Add(ext, icon);
                }

                if (icon != null)
                {
                    // The icon is converted to a 16 by 16 WPF image, matching the size of the
                    // bundled icons.
                    node.DataContext = Veldevik.Common.Wpf.ImageUtility.FromSystemDrawingIcon(icon, 16, 16);
                }
            }
        }

        /// <summary>
        /// Find level of treenode.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
		private int FindTreeLevel(DependencyObject control)
        {
            // Counts TreeViewItem ancestors in the logical tree up to the TreeView, so a root node
            // gives 0 and its child 1; a null control gives 0.
            int level = 0;
            if (control != null)
            {
                var parent = LogicalTreeHelper.GetParent(control);
                while (!(parent is TreeView) && parent != null)
                {
                    if (parent is TreeViewItem)
                    {
                        level++;
                    }

                    parent = LogicalTreeHelper.GetParent(parent);
                }
            }

            return level;
        }

        /// <summary>
        /// Gets parent item of the tree node.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private TreeViewItem GetParentItem(TreeViewItem item)
        {
            // Walks the logical parents until a TreeViewItem is found, and returns null when no
            // ancestor is one, as for a root node inside the TreeView.
            var parent = LogicalTreeHelper.GetParent(item);
            while (parent != null)
            {
                if (parent is TreeViewItem)
                {
                    return (TreeViewItem)parent;
                }

                parent = LogicalTreeHelper.GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// Builds the identity used to restore state: headers from the root down joined by ".",
        /// with "*" removed, e.g. "MyApp*" &gt; "Forms" &gt; "Main.cs" gives "MyApp.Forms.Main.cs".
        /// A null node throws ArgumentNullException.
        /// </summary>
        private string GetFullPath(TreeViewItem node)
        {
            if (node == null)
            {
                throw new ArgumentNullException();
            }

            string fullPath = Convert.ToString(node.Header);
            for (TreeViewItem parentNode = GetParentItem(node); parentNode != null; parentNode = GetParentItem(parentNode))
            {
                fullPath = parentNode.Header?.ToString() + "." + fullPath;
            }

            return fullPath.Replace("*", string.Empty);
        }

        /// <summary>
        /// Paths captured by BeforeRefresh and matched against the rebuilt nodes in AfterRefresh;
        /// they are empty when nothing was selected or the tree had no root.
        /// </summary>
        private string selectedNode = string.Empty;
        private string topNode = string.Empty;

        /// <summary>
        /// Searches the container's direct items by reference first, then goes depth-first through
        /// children with items. Each branch is expanded while it is searched, and its previous
        /// expansion is restored if the item is not found there. Returns true once the item is
        /// selected, scrolled into view and focused.
        /// </summary>
        private bool ExpandAndSelectItem(ItemsControl container, object itemToSelect)
        {
            foreach (object item in container.Items)
            {
                if (item == itemToSelect)
                {
                    // An item with no container found here is passed over, and the search
                    // continues with the children.
                    var itemContainer = container.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                    if (itemContainer != null)
                    {
                        itemContainer.IsSelected = true;
                        itemContainer.BringIntoView();
                        itemContainer.Focus();
                        return true;
                    }
                }
            }

            foreach (object item in container.Items)
            {
                var itemContainer = container.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (itemContainer != null && itemContainer.Items.Count > 0)
                {
                    bool oldExpanded = itemContainer.IsExpanded;
                    itemContainer.IsExpanded = true;
                    if (!ExpandAndSelectItem(itemContainer, itemToSelect))
                    {
                        itemContainer.IsExpanded = oldExpanded;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Matching is case-sensitive, so "photo.PNG" is not treated as an image and falls through
        /// to the other checks.
        /// </summary>
        private bool IsImageFile(string fileName)
        {
            return fileName.EndsWith(".png") || fileName.EndsWith(".jpg") || fileName.EndsWith(".jpeg") ||
                fileName.EndsWith(".gif") || fileName.EndsWith(".bmp") || fileName.EndsWith(".tiff") || fileName.EndsWith(".jpe");
        }

        /// <summary>
        /// Only the icon in DataContext changes; sender is the folder node the handler was attached
        /// to.
        /// </summary>
        private void FolderNode_Collapsed(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem)
            {
                ((TreeViewItem)sender).DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "folder_Closed_16xLG.png"), UriKind.Relative));
            }
        }

        private void FolderNode_Expanded(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem)
            {
                ((TreeViewItem)sender).DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "folder_Open_16xLG.png"), UriKind.Relative));
            }
        }

        /// <summary>
        /// Properties gets a property icon, and other folders get the closed folder image.
        /// </summary>
        private string FolderIcon(string folderName)
        {
            if (!folderName.Equals("Properties"))
            {
                return "folder_Closed_16xLG.png";
            }

            return "Property_16x.png";
        }

        /// <summary>
        /// Compares file names without their last extension, ignoring case. On a tie it compares
        /// extensions, with the language's own extension counted as empty, so the code file sorts
        /// before same-named files.
        /// </summary>
        internal class FileComparer : IComparer<string>
        {
            string langExt;

            public FileComparer(string langExt)
            {
                this.langExt = langExt;
            }

            public int Compare(string x, string y)
            {
                var nameX = Path.GetFileNameWithoutExtension(x);
                var nameY = Path.GetFileNameWithoutExtension(y);
                var result = string.Compare(nameX, nameY, StringComparison.OrdinalIgnoreCase);

                if (result == 0)
                {
                    string extX = GetExtension(x);
                    string extY = GetExtension(y);
                    result = string.Compare(extX, extY, StringComparison.OrdinalIgnoreCase);
                }

                return result;
            }

            /// <summary>
            /// A designer file's extension is taken as the whole ".Designer.{ext}" suffix, not just
            /// the last part.
            /// </summary>
            private string GetExtension(string file)
            {
                var ext = Path.GetExtension(file);
                var designExt = string.Format(".Designer.{0}", langExt);
                if (file.EndsWith(designExt))
                {
                    ext = designExt;
                }
                else if (ext == "." + langExt)
                {
                    return string.Empty;
                }

                return ext;
            }
        }
	}
}

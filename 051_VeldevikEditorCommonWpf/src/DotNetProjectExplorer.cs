/*
 * Fills the project tree for a .NET project: first a Dependencies node, then the entries the base
 * class builds, then reference and framework nodes, project folders and resource files. The
 * BuildNode override places each file under folder nodes taken from its path. It also groups
 * related files, such as code-behind under its XAML file or a Resources.Designer file under
 * Resources.resx, moving a node already in the tree when its partner arrives later. It relies on
 * state held by the base class: the project, the language extension langExt and the base directory
 * baseDir.
 */
using Veldevik.Common.Projects.DotNet; using Veldevik.Editor.Wpf;
using System;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Veldevik.Common.Projects;

namespace Veldevik.Editor.Common.Wpf
{
    /// <summary>
    /// Defines a project explorer for .NET languages
    /// </summary>
    public class DotNetProjectExplorer : ProjectExplorer
    {
        private const string Dependencies = "Dependencies";
        private const string References = "References";
        private const string Frameworks = "Frameworks";
        private const string ReferencesImageName = "Reference_16x.png";
        private const string DependenciesImageName = "DependencyGraph_16x.png";
        private const string FrameworksImageName = "Frameworks_16x.png";

        /// <summary>
        /// Initializes a new instance of the <see cref="DotNetProjectExplorer"/> class.
        /// </summary>
        public DotNetProjectExplorer() { }

        /// <summary>
        /// Null when the base class project is missing or is not a DotNetProject; the code below
        /// checks for that before use.
        /// </summary>
        protected DotNetProject Project => this.project as DotNetProject;

        /// <summary>
        /// Gets a name of the image resource for the project node
        /// </summary>
        protected override string GetProjectImage()
        {
            // Only the extension "cs" selects the C# icon; any other value gets the Visual Basic
            // icon.
            return this.langExt.Equals("cs") ? "CS_ProjectSENode_16x.png" : "VB_ProjectSENode_16x.png";
        }

        /// <summary>
        /// Builds the tree from the syntax tree
        /// </summary>
        /// <param name="root">Root node of the tree</param>
        protected override void BuildSyntaxTree(TreeViewItem root)
        {
            // Create dependencies item.
            var dependenciesNode = this.BuildNode(root.Items, string.Empty, Dependencies, DependenciesImageName);

            // Read before the null check below; null when Project is null.
            var references = this.Project?.References.Concat(this.Project.AutoReferences).ToArray();

            // Build project tree.
            base.BuildSyntaxTree(root);

            // With no project, the tree keeps what the base class built plus an empty Dependencies
            // node, which was added before the base call and so is the root's first child.
            if (this.Project == null)
            {
                return;
            }

            // Create a "References" node.
            if (references.Length != 0)
            {
                // References are ordered by Name but shown by the text GetReferenceName derives
                // from FullName.
                var refsThenSorted = references.OrderBy(x => x.Name).ToList();
                var refsNode = this.BuildNode(dependenciesNode.Items, string.Empty, References, ReferencesImageName);

                foreach (var reference in refsThenSorted)
                {
                    var nameToDisplay = this.GetReferenceName(reference.FullName);
                    var node = this.BuildNode(refsNode.Items, string.Empty, nameToDisplay, ReferencesImageName);
                    // The tag is set only when BuildNode left it empty, so a FormNodeData it may
                    // have assigned is kept.
                    if (node.Tag == null)
                    {
                        node.Tag = reference;
                    }
                }
            }

            if (this.Project.FrameworkReferences.Count > 0)
            {
                // Each framework becomes a child of Frameworks, with its assemblies as leaves
                // tagged with the assembly object.
                var frameworksThenSorted = this.Project.FrameworkReferences.OrderBy(x => x.Name).ToList();
                var frameworksNode = this.BuildNode(dependenciesNode.Items, string.Empty, Frameworks, FrameworksImageName);

                foreach (var framework in frameworksThenSorted)
                {
                    var frameworkNode = this.BuildNode(frameworksNode.Items, string.Empty, framework.Name, FrameworksImageName);
                    foreach (var assembly in framework.Assemblies)
                    {
                        var node = this.BuildNode(frameworkNode.Items, string.Empty, assembly.Name, ReferencesImageName);
                        if (node.Tag == null)
                        {
                            node.Tag = assembly;
                        }
                    }
                }
            }

            if (this.Project.Folders.Count > 0)
            {
                // Project folders go through GetFolder, the same helper BuildNode uses to descend
                // a path one segment at a time.
                foreach (var folder in this.Project.Folders)
                {
                    this.GetFolder(root.Items, folder);
                }
            }

            // Resource files are added in sorted order of their stored paths, each under folder
            // nodes taken from its path relative to baseDir.
            var resourcesThenSorted = this.Project.Resources.OrderBy(x => x).ToList();
            foreach (var file in resourcesThenSorted)
            {
                var fileName = Path.GetFileName(file);
                var filePath = this.GetFilePath(file);
                var relativePath = filePath;

                if (!string.IsNullOrEmpty(this.baseDir))
                {
                    // MakeRelativeUri gives a forward-slash path with escapes such as %20, which
                    // UnescapeDataString turns back into plain characters.
                    var baseUri = new Uri(this.baseDir);
                    var folderUri = new Uri(filePath);
                    relativePath = Uri.UnescapeDataString(baseUri.MakeRelativeUri(folderUri).ToString());
                }

                // A "../" segment means the file lies outside the base directory; such files get
                // an empty path and are placed directly under the root.
                if (relativePath.Contains(@"../"))
                    relativePath = string.Empty;

                this.BuildNode(root.Items, relativePath, fileName, "GenerateFile_16x.png");
            }
        }

        /// <summary>
        /// Builds a tree node for specific node name
        /// </summary>
        /// <param name="nodes">Collection of child nodes</param>
        /// <param name="path">Node path</param>
        /// <param name="nodeName">Node name</param>
        /// <param name="imageName">Image name</param>
        /// <param name="file">File path</param>
        /// <returns>A tree node for specific node name</returns>
        protected override TreeViewItem BuildNode(ItemCollection nodes, string path, string nodeName, string imageName, string file)
        {
            if (path != string.Empty)
            {
                // Both separators split the path, and the walk stops at the first empty segment,
                // so "Views/Main/" descends into Views and then Main and ignores the trailing
                // slash.
                var pathParts = path.Split(new char[] { '\\', '/' });
                for (var i = 0; i < pathParts.Length; i++)
                {
                    if (pathParts[i] == string.Empty)
                        break;
                    nodes = this.GetFolder(nodes, pathParts[i]);
                }
            }

            TreeViewItem node = null;
            // Outside WPF projects, a Resources.resx that finds its designer file returns early,
            // skipping design-node processing and icon lookup below.
            if (!(this.Project?.IsWpf ?? false) && this.ProcessResourcesNode(nodes, nodeName, ref node))
                return node;

            node = this.CreateNewNode(nodeName, imageName);
            if (this.Project?.IsWpf ?? false)
            {
                // Example with langExt "cs": "MainWindow.xaml.cs" finds the existing node
                // "MainWindow.xaml".
                var baseNode = this.FindXamlNode(nodes, node, nodeName);
                if (baseNode != null)
                {
                    // The XAML node's tag may still be a plain path string or may already be a
                    // FormNodeData, so both forms are read.
                    var formName = baseNode.Tag as string;
                    if (string.IsNullOrEmpty(formName))
                    {
                        var nodeData = baseNode.Tag as FormNodeData;
                        formName = nodeData?.FileName;
                    }

                    // App.xaml opens in code mode; any other XAML file opens in the designer.
                    baseNode.Tag = new FormNodeData(formName, formName,
                        string.Compare("App.xaml", Path.GetFileName(formName), true) == 0 ? FormOpenMode.Code : FormOpenMode.Design);
                    // From here the code-behind node is added under the XAML node, with a tag
                    // pointing at the code-behind file in the XAML file's folder.
                    nodes = baseNode.Items;
                    node.DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "GenerateFile_16x.png"), UriKind.Relative));
                    node.Tag = new FormNodeData(formName, Path.Combine(Path.GetDirectoryName(formName), nodeName), FormOpenMode.Code);

                    // A second child with the XAML file's own header opens that XAML file in code
                    // mode, next to the design view the parent node gives.
                    var copyCodeNode = this.CreateNewNode(nodeName, imageName);
                    copyCodeNode.Header = baseNode.Header;
                    copyCodeNode.Tag = new FormNodeData(formName, formName, FormOpenMode.Code);
                    copyCodeNode.DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "GenerateFile_16x.png"), UriKind.Relative));
                    baseNode.Items.Add(copyCodeNode);
                }

                // Covers the reverse order, where the code-behind node already exists when the
                // XAML file arrives.
                this.ProcessWpfDesignNode(nodes, node);
                nodes.Add(node);
            }
            else
            {
                TreeViewItem parentNode = null;
                string newNodeName = nodeName;
                // These checks may rewrite newNodeName, and that rewritten name is what locates
                // the parent form node.
                if (this.IsResourceNode(nodeName, ref newNodeName) ||
                    this.IsDesignerNode(nodeName, ref newNodeName))
                {
                    parentNode = this.FindParentFormNode(nodes, newNodeName);
                    if (parentNode != null)
                    {
                        nodes = parentNode.Items;
                        var parentNodeData = (FormNodeData)parentNode.Tag;
                        // The nested node keeps the parent's form id and points at its own file in
                        // the parent file's directory.
                        node.Tag = new FormNodeData(parentNodeData.FormId, Path.Combine(Path.GetDirectoryName(parentNodeData.FileName), nodeName), FormOpenMode.Code);
                    }
                }

                nodes.Add(node);
            }

            // Both branches reach ProcessDesignNode with the collection the node was finally added
            // to.
            this.ProcessDesignNode(nodes, node, nodeName);

            // An icon is looked up from the file only when no image name was given and the file is
            // not XAML.
            if (string.IsNullOrEmpty(imageName) && !file.EndsWith(".xaml"))
            {
                this.TryGetIcon(node, file);
            }

            return node;
        }

        /// <summary>
        /// Gets name of reference
        /// </summary>
        /// <param name="reference">A full name of reference</param>
        /// <returns>A name of reference</returns>
        private string GetReferenceName(string reference)
        {
            string name;
            if (!Path.IsPathRooted(reference))
            {
                var asn = new System.Reflection.AssemblyName(Path.GetFileName(reference));
                if (asn.Version != null)
                {
                    return asn.Name;
                }
            }

            // Otherwise the file name is used, dropping a lower-case ".dll": "C:\libs\Foo.Bar.dll"
            // gives "Foo.Bar", while "Foo.DLL" keeps its extension.
            if (reference.EndsWith(".dll"))
            {
                name = Path.GetFileNameWithoutExtension(reference);
            }
            else
            {
                name = Path.GetFileName(reference);
            }

            return name;
        }

        /// <summary>
        /// Process node of WPF design node.
        /// </summary>
        /// <param name="nodes">Collection of nodes.</param>
        /// <param name="xamlNode">Xaml node.</param>
        private void ProcessWpfDesignNode(ItemCollection nodes, TreeViewItem xamlNode)
        {
            // The designer name is the XAML header plus the language extension, so
            // "MainWindow.xaml" looks for "MainWindow.xaml.cs" when langExt is "cs".
            var designerName = string.Format("{0}.{1}", xamlNode.Header, this.langExt);
            var designNode = this.FindNode(nodes, designerName);
            if (designNode != null)
            {
                designNode.DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "GenerateFile_16x.png"), UriKind.Relative));
                // The found node is detached from its current parent first, because a WPF element
                // can have only one logical parent and adding it elsewhere while still attached
                // throws.
                var parent = ItemsControl.ItemsControlFromItemContainer(designNode);
                if (parent != null)
                    parent.Items.Remove(designNode);
                xamlNode.Items.Add(designNode);

                // The found node's tag is read as its file path string. The XAML path is built
                // from that directory and the XAML header, then stored as a design-mode
                // FormNodeData.
                var path = designNode.Tag as string;
                path = Path.Combine(Path.GetDirectoryName(path), xamlNode.Header.ToString());
                xamlNode.Tag = new FormNodeData(path, path, FormOpenMode.Design);
            }
        }

        /// <summary>
        /// Finds xaml node.
        /// </summary>
        /// <param name="nodes">Collection of nodes.</param>
        /// <param name="node">Parent tree node.</param>
        /// <param name="nodeName">Node name.</param>
        /// <returns>Found xaml node.</returns>
        private TreeViewItem FindXamlNode(ItemCollection nodes, TreeViewItem node, string nodeName)
        {
            // Matches names that end with the language extension text and contain ".xaml";
            // stripping the last extension gives the XAML file name to search for.
            if (nodeName.EndsWith(this.langExt) && nodeName.Contains(".xaml"))
            {
                var baseName = Path.GetFileNameWithoutExtension(nodeName);

                var baseNode = this.FindNode(nodes, baseName);
                if (baseNode != null)
                {
                    // On a match the XAML node gets the WPF window icon.
                    baseNode.DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "WPFApplication_16x.png"), UriKind.Relative));
                    return baseNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Processes nodes for .resx files
        /// </summary>
        /// <param name="nodes">Collection of nodes</param>
        /// <param name="nodeName">Node name</param>
        /// <param name="node">New created node</param>
        private bool ProcessResourcesNode(ItemCollection nodes, string nodeName, ref TreeViewItem node)
        {
            var result = false;
            // Only the exact, case-sensitive name "Resources.resx" is grouped. When no designer
            // node is found the method returns false and BuildNode creates the node normally.
            if (nodeName.Equals("Resources.resx"))
            {
                // Check whether this file is .resx file of a .designer file
                var designerNode = this.FindNode(nodes, string.Format("Resources.Designer.{0}", this.langExt));
                if (designerNode != null)
                {
                    // Create a .resx file node
                    var parent = ItemsControl.ItemsControlFromItemContainer(designerNode);
                    // As in ProcessWpfDesignNode, the designer node is detached before it is
                    // re-added under the new .resx node.
                    if (parent != null)
                        parent.Items.Remove(designerNode);
                    node = this.CreateNewNode(nodeName, "FileGroup_16x.png");
                    nodes.Add(node);

                    node.Items.Add(designerNode);
                    designerNode.DataContext = new BitmapImage(new Uri(string.Format("Images/{0}", "GenerateFile_16x.png"), UriKind.Relative));

                    return true;
                }
            }

            return result;
        }
    }
}

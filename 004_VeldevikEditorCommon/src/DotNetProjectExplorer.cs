/*
 * Shows a .NET project as a tree: a Dependencies branch with assembly, project and framework
 * references, then the nodes the base explorer builds, then project folders and resource files.
 * BuildSyntaxTree drives the build, and every node goes through the BuildNode override. For WPF
 * and MAUI projects, BuildNode nests a code file such as "Main.xaml.cs" under its "Main.xaml"
 * node. Other projects route names through resource and designer checks that can attach a node
 * under a parent form node. A node left with a negative image index gets an icon taken from its
 * file's extension, and each extension's icon is cached in standardIcons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using SR = Veldevik.Common.StringConsts;

namespace Veldevik.Editor.Common
{
    /// <summary>
    /// Represents the project explorer window.
    /// </summary>
    public class DotNetProjectExplorer : ProjectExplorer
    {
        /// <summary>
        /// Index of project image in image list.
        /// </summary>
        protected const int ProjectImageVB = 18;

        /// <summary>
        /// Image-list indexes used for the nodes this class adds; they must match the positions of
        /// the images in the explorer's image list.
        /// </summary>
        private const int ReferenceImage = 1;

        private const int FormResourceImage = 4;

        private const int WpfFormClassImage = 10;

        private const int DependenciesImage = 16;

        private const int FrameworksImage = 17;

        private const string Dependencies = "Dependencies";

        private const string Frameworks = "Frameworks";

        private const string References = "References";

        /// <summary>
        /// Initializes a new instance of the <see cref="DotNetProjectExplorer"/> class.
        /// </summary>
        public DotNetProjectExplorer()
        {
        }

        /// <summary>
        /// Gets underlying Project, if any.
        /// </summary>
        protected Veldevik.Common.Projects.DotNet.DotNetProject? Project
        {
            get
            {
                // The base field may hold another project type; callers then get null and skip all
                // .NET-specific nodes.
                if (project is not Veldevik.Common.Projects.DotNet.DotNetProject)
                    return null;

                return (Veldevik.Common.Projects.DotNet.DotNetProject)project;
            }
        }

        /// <summary>
        /// Gets index of image in image list, which represents language.
        /// </summary>
        /// <returns>Index of image in image list, which represents language.</returns>
        protected override int GetProjectImageIndex()
        {
            // Any language extension other than "cs" gets the ProjectImageVB index.
            if (!langExt.Equals("cs"))
                return ProjectImageVB;
            else
                return ProjectImage;
        }

        /// <inheritdoc/>
        protected override void BuildSyntaxTree(TreeNode root)
        {
            // The Dependencies node is created before the base builds its nodes, so it comes first
            // under the root; it stays empty when Project is null.
            TreeNode dependenciesNode = BuildNode(
                root.Nodes,
                string.Empty,
                Dependencies,
                DependenciesImage);

            base.BuildSyntaxTree(root);

            if (Project is null)
                return;

            // The References group is created only when there are direct or project references;
            // AutoReferences alone do not cause it to appear.
            if (Project.References.Count > 0 || Project.ProjectReferences.Count > 0)
            {
                TreeNode referencesNode = BuildNode(
                    dependenciesNode.Nodes,
                    string.Empty,
                    References,
                    ReferenceImage);
                foreach (var reference in Project.References.Concat(Project.AutoReferences).ToArray())
                {
                    string display = GetReferenceName(reference);
                    TreeNode refNode = BuildNode(
                        referencesNode.Nodes,
                        string.Empty,
                        display,
                        ReferenceImage);
                    // Tag is set only when BuildNode left it empty, so form data that BuildNode
                    // attached is not replaced.
                    if (refNode.Tag is null)
                        refNode.Tag = reference;
                }

                foreach (var reference in Project.ProjectReferences)
                {
                    // A project reference without a name is labelled from its path, e.g.
                    // "..\Lib\Lib.csproj" becomes "Lib"; if both are empty the label is empty.
                    string projectName = string.IsNullOrEmpty(reference.ProjectName) &&
                        !string.IsNullOrEmpty(reference.ProjectPath)
                        ? Path.GetFileNameWithoutExtension(reference.ProjectPath)
                        : reference.ProjectName;
                    TreeNode refNode = BuildNode(
                        referencesNode.Nodes,
                        string.Empty,
                        projectName,
                        ReferenceImage);
                    if (refNode.Tag is null)
                        refNode.Tag = reference;
                }
            }

            if (Project.FrameworkReferences.Count > 0)
            {
                TreeNode frameworksNode = BuildNode(
                    dependenciesNode.Nodes,
                    string.Empty,
                    Frameworks,
                    FrameworksImage);
                foreach (var framework in Project.FrameworkReferences)
                {
                    TreeNode frameworkNode = BuildNode(
                        frameworksNode.Nodes,
                        string.Empty,
                        framework.Name,
                        FrameworksImage);

                    foreach (var reference in framework.Assemblies)
                    {
                        TreeNode refNode = BuildNode(
                            frameworkNode.Nodes,
                            string.Empty,
                            reference.Name,
                            ReferenceImage);
                        if (refNode.Tag is null)
                            refNode.Tag = reference;
                    }
                }
            }

            // Each listed folder gets a node even when no file sits in it.
            if (Project.Folders.Count > 0)
            {
                foreach (string folder in Project.Folders)
                    GetFolder(root.Nodes, folder);
            }

            foreach (string resource in Project.Resources)
            {
                string fileName = Path.GetFileName(resource);
                string sourcePath = GetFilePath(resource);
                string relativeFolder = sourcePath;
                // Makes the resource location relative to baseDir and unescapes it, e.g. base
                // "C:\Proj\" and "C:\Proj\Res\" give "Res/", which BuildNode splits into folder
                // nodes.
                if (!string.IsNullOrEmpty(baseDir))
                {
                    Uri baseUri = new Uri(baseDir);
                    Uri folderUri = new Uri(sourcePath);
                    relativeFolder = Uri.UnescapeDataString(baseUri.MakeRelativeUri(folderUri).ToString());
                }

                // A location outside baseDir yields a "../" path; such resources are placed
                // directly under the root.
                if (relativeFolder.Contains("../"))
                    relativeFolder = string.Empty;

                BuildNode(
                    root.Nodes,
                    relativeFolder,
                    fileName,
                    FormResourceImage);
            }
        }

        /// <inheritdoc/>
        protected override TreeNode BuildNode(
            TreeNodeCollection nodes,
            string path,
            string nodeName,
            int index,
            string file)
        {
            TreeNode? node = null;
            // Walks or creates one folder node per path segment. The walk stops at the first empty
            // segment, so "Res/Icons/" descends through two folders.
            if (path != string.Empty)
            {
                string[] folders = path.Split('\\', '/');
                for (int i = 0; i < folders.Length; i++)
                {
                    if (folders[i] == string.Empty)
                        break;

                    nodes = GetFolder(nodes, folders[i]);
                }
            }

            // For projects that are neither WPF nor MAUI, ProcessResourcesNode may supply the node
            // itself, and that node is returned without further handling.
            if (!(Project?.IsWpf ?? false) && !(Project?.IsMaui ?? false) && ProcessResourcesNode(nodes, nodeName, ref node))
                return node;

            if ((Project?.IsWpf ?? false) || (Project?.IsMaui ?? false))
            {
                // A code-behind name such as "Main.xaml.cs" is inserted under its "Main.xaml" node
                // when that node already exists.
                TreeNode? parentNode = FindXamlNode(nodes, nodeName);
                if (parentNode is not null)
                    nodes = parentNode.Nodes;
                node = nodes.Insert(nodes.Count, nodeName);
                node.Name = nodeName;
                node.ImageIndex = index;
                node.SelectedImageIndex = index;

                if (parentNode is not null)
                {
                    string? parentNodeName = parentNode.Tag as string;
                    // The code-behind node records the XAML node's Tag as the form id, and the
                    // XAML node's directory plus its own name as the file to open as code.
                    node.Tag = new FormNodeData(
                        parentNodeName,
                        Path.Combine(Path.GetDirectoryName(parentNodeName), nodeName),
                        FormOpenMode.Code);
                    node.ImageIndex = FormResourceImage;
                    node.SelectedImageIndex = FormResourceImage;
                }

                // Handles the reverse order: when the XAML file arrives after its code file, the
                // code node is moved under it.
                ProcessWpfDesignNode(nodes, node);
            }
            else
            {
                TreeNode? parentNode = null;
                string baseFileName = nodeName;
                // Both checks may rewrite baseFileName to the name of the owning form file, which
                // is then looked up among the siblings.
                if (IsResourceNode(nodeName, ref baseFileName) || IsDesignerNode(nodeName, ref baseFileName))
                {
                    parentNode = FindParentFormNode(nodes, baseFileName);
                    if (parentNode is not null)
                        nodes = parentNode.Nodes;
                }

                node = nodes.Insert(nodes.Count, nodeName);

                if (parentNode is not null)
                {
                    // The parent's Tag is cast directly, so a parent returned by
                    // FindParentFormNode must carry FormNodeData.
                    FormNodeData data = (FormNodeData)parentNode.Tag;
                    node.Tag = new FormNodeData(
                        data.FormId,
                        Path.Combine(Path.GetDirectoryName(data.FileName), nodeName),
                        FormOpenMode.Code);
                }

                node.Name = nodeName;
                node.ImageIndex = index;
                node.SelectedImageIndex = index;

                ProcessDesignNode(nodes, node);
            }

            // A negative index means no fixed image was given. The icon is looked up by file
            // extension, or extracted from the file, appended to the image list and cached, so
            // each extension is extracted once.
            if (node.ImageIndex < 0)
            {
                var imageKey = Path.GetExtension(file);
                if (!standardIcons.TryGetValue(imageKey, out index))
                {
                    if (File.Exists(file))
                    {
                        Icon? icon = Icon.ExtractAssociatedIcon(file);
                        node.TreeView!.ImageList!.Images.Add(icon);
                        index = node.TreeView!.ImageList!.Images.Count - 1;
                        standardIcons.Add(imageKey, index);
                    }
                    else
                    {
                        // A missing file leaves the node without an image.
                        index = -1;
                    }
                }

                node.ImageIndex = index;
                node.SelectedImageIndex = index;
            }

            return node;
        }

        private bool IsNugetReference(string reference) =>
            reference.StartsWith(SR.NugetPrefix);

        /// <summary>
        /// NuGet references are labelled by Name and others by FullName, and either value is then
        /// shortened by the string overload.
        /// </summary>
        private string GetReferenceName(Veldevik.Common.Projects.DotNet.DotNetProject.AssemblyReference reference) =>
            GetReferenceName(IsNugetReference(reference.FullName)
                ? reference.Name
                : reference.FullName);

        private string GetReferenceName(string reference)
        {
            if (!Path.IsPathRooted(reference))
            {
                AssemblyName name = new(Path.GetFileName(reference));
                if (name.Version is not null)
                    return name.Name;
            }

            // Only a ".dll" suffix is stripped, e.g. "C:\libs\Foo.dll" gives "Foo"; other names
            // keep their extension.
            if (!reference.EndsWith(".dll"))
                return Path.GetFileName(reference);

            return Path.GetFileNameWithoutExtension(reference);
        }

        private void ProcessWpfDesignNode(TreeNodeCollection nodes, TreeNode xamlNode)
        {
            if (xamlNode.Name.EndsWith(".xaml"))
            {
                // Builds the expected code-behind name, e.g. "Main.xaml" with langExt "cs" gives
                // "Main.xaml.cs".
                TreeNode? wpfCodeNode = FindNode(nodes, string.Format("{0}.{1}", xamlNode.Name, langExt));
                if (wpfCodeNode is not null)
                {
                    wpfCodeNode.Remove();
                    xamlNode.Nodes.Add(wpfCodeNode);
                }
            }
        }

        private TreeNode? FindXamlNode(TreeNodeCollection nodes, string nodeName)
        {
            // Matches names like "Main.xaml.cs" and looks up "Main.xaml". A match also switches
            // that node to the WPF form-class image.
            if (nodeName.EndsWith(langExt) && nodeName.Contains(".xaml"))
            {
                string xamlName = Path.GetFileNameWithoutExtension(nodeName); // without .cs (for example)
                TreeNode? xamlNode = FindNode(nodes, xamlName);
                if (xamlNode is not null)
                {
                    xamlNode.ImageIndex = WpfFormClassImage;
                    xamlNode.SelectedImageIndex = WpfFormClassImage;
                    return xamlNode;
                }
            }

            return null;
        }
    }
}

/*
 * Fills a WinForms TreeView with a project's files. Files are grouped into folder nodes by their
 * path relative to the project file, and form designer and resource files are nested under the
 * form's main code file. UpdateExplorer is the entry point: it stores the project and its default
 * extension, then rebuilds the tree from scratch. The rebuild sits between BeforeRefresh and
 * AfterRefresh, which record and then restore expanded nodes, the selected node and the scroll
 * position by full path. Files are sorted first so that a form's code file is added before the
 * files nested under it, and unknown file types get their shell icon, cached per extension.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Common.Projects;

namespace Veldevik.Editor.Common
{
	public class ProjectExplorer
	{
		/// <summary>
		/// Image-list indexes; the TreeView's ImageList must hold matching images at these
		/// positions.
		/// </summary>
		protected const int ProjectImage = 0;
		private const int PropertiesImage = 2;
		private const int ClassImage = 3;
		private const int FormResourceImage = 4;
		private const int FormClassImage = 5;
		private const int ResourcesImage = 6;
		private const int FolderCloseImage = 7;
		private const int ClassImageVB = 9;
		private const int SettingsImage = 12;
		private const int ConfigImage = 13;
		private const int PictureImage = 14;
		private const int TextImage = 15;

		private TreeView explorer;
		protected Project project;
		protected string langExt;
		protected string baseDir;
		/// <summary>
		/// Maps a file extension to the index of a shell-associated icon already appended to the
		/// tree's ImageList, so each extension's icon is extracted and added once.
		/// </summary>
		protected IDictionary<string, int> standardIcons;
		/// <summary>
		/// Full paths, without the modified marker, of the selected and topmost visible nodes;
		/// BeforeRefresh captures them and AfterRefresh matches them against the rebuilt tree.
		/// </summary>
		private string selectedNode;
		private string topNode;

		public ProjectExplorer()
		{
			langExt = string.Empty;
			baseDir = string.Empty;
			standardIcons = new Dictionary<string, int>();
			selectedNode = string.Empty;
			topNode = string.Empty;
		}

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
		/// A Project tag answers through its own IsFolder flag; otherwise only nodes tagged with
		/// the folder marker string, as GetFolder creates them, count as folders.
		/// </summary>
		public static bool IsFolderNode(TreeNode node)
		{
			if (node.Tag != null && node.Tag is Project)
				return ((Project)node.Tag).IsFolder;
			return node.Tag != null && node.Tag is string && ((string)node.Tag).Equals(StringConsts.FolderNode);
		}

		/// <summary>
		/// Form nodes carry FormNodeData and plain file nodes carry their path string, while folder
		/// nodes yield an empty string; a node tagged with a Project or nothing yields null,
		/// because the as-cast fails and null differs from the marker.
		/// </summary>
		public static string GetFileNameFromNode(TreeNode node)
		{
			var tag = node.Tag;
			string fileName = tag is FormNodeData nodeData ? nodeData.FileName : tag as string;
			return string.Compare(fileName, StringConsts.FolderNode) != 0 ? fileName : string.Empty;
		}

		/// <summary>
		/// Null-safe; unlike IsFolderNode it ignores Project tags and recognises only the folder
		/// marker string.
		/// </summary>
		public static bool IsProjectFolder(TreeNode node)
		{
			return string.Compare(node?.Tag as string, StringConsts.FolderNode) == 0;
		}

		/// <summary>
		/// Does nothing until ExplorerTree is assigned; a null project empties the tree and the
		/// language extension.
		/// </summary>
		public virtual void UpdateExplorer(Project project)
		{
			if (explorer == null)
			{
				return;
			}

			this.project = project;
			langExt = project != null ? project.DefaultExtension : string.Empty;
			BuildSyntaxTree(explorer);
		}

		protected virtual int GetProjectImageIndex()
		{
			return ProjectImage;
		}

		/// <summary>
		/// BeforeRefresh runs before the tree is cleared so the old nodes can still be read;
		/// AfterRefresh runs in finally, so saved state is reapplied and EndUpdate is reached even
		/// when building throws.
		/// </summary>
		protected virtual void BuildSyntaxTree(TreeView treeView)
		{
			var expand = new List<string>();

			treeView.BeginUpdate();
			BeforeRefresh(expand);
			try
			{
				treeView.Nodes.Clear();
				if (project != null)
				{
					// The trailing slash makes Uri.MakeRelativeUri treat the base as a directory;
					// a project file in C:\p gives base "C:\p/", and a file in C:\p\src then
					// becomes "src/".
					baseDir = Path.GetDirectoryName(project.ProjectFileName);
					if (!string.IsNullOrEmpty(baseDir))
                    {
						baseDir += "/";
                    }

					// The asterisk marks unsaved changes; GetFullPath strips it so saved paths
					// still match when the marker appears or disappears.
					string projectName = project.IsModified ? project.ProjectName + "*" : project.ProjectName;
					var projectNode = BuildNode(treeView.Nodes, string.Empty, projectName, GetProjectImageIndex());
					projectNode.Tag = project;
					BuildSyntaxTree(projectNode);
				}
			}
			finally
			{
				AfterRefresh(expand);
				treeView.EndUpdate();
			}
		}

		/// <summary>
		/// Sorting with FileComparer orders Form1.cs, Form1.resx, Form1.Designer.cs, so the form's
		/// code node exists before the dependent files look for it as their parent.
		/// </summary>
		protected virtual void BuildSyntaxTree(TreeNode root)
		{
			var files = project.Files.ToList();
			files.Sort(new FileComparer(langExt));

			foreach (string s in files)
			{
				string nodeName = Path.GetFileName(s);
				string filePath = GetFilePath(s);
				string relativePath = filePath;
				if (!string.IsNullOrEmpty(baseDir))
				{
					var baseUri = new Uri(baseDir);
					var folderUri = new Uri(filePath);
					relativePath = Uri.UnescapeDataString(baseUri.MakeRelativeUri(folderUri).ToString());
				}
				
				// Files outside the project directory produce a path climbing with ../ and are
				// placed directly under the project node.
				if (relativePath.Contains("../"))
				{
					relativePath = string.Empty;
				}

				// BuildNode tags form-related files with FormNodeData; every other file node keeps
				// its original project path as tag.
				var node = BuildNode(root.Nodes, relativePath, nodeName, GetImageIndex(nodeName), s);
				if (node.Tag == null)
				{
					node.Tag = s;
				}
			}
		}

		protected virtual TreeNode BuildNode(TreeNodeCollection nodes, string path, string nodeName, int index)
		{
			return BuildNode(nodes, path, nodeName, index, string.Empty);
		}

		/// <summary>
		/// Walks or creates one folder node per path segment and stops at the first empty segment,
		/// so the trailing slash ends the walk; "src/ui/" descends into src, then ui.
		/// </summary>
		protected virtual TreeNode BuildNode(TreeNodeCollection nodes, string path, string nodeName, int index, string file)
		{
			TreeNode result = null;

			if (path != string.Empty)
			{
				var folders = path.Split(new char[] { '\\', '/' });
				for (int i = 0; i < folders.Length; i++)
				{
					if (folders[i] == string.Empty)
					{
						break;
					}

					nodes = GetFolder(nodes, folders[i]);
				}
			}

			TreeNode parentFormNode = null;

			string newName = nodeName;
			// A .resx or .Designer file whose base name matches a sibling, such as Form1.resx
			// beside Form1.cs, is added under that sibling instead of the folder;
			// FindParentFormNode also turns the sibling into a form node.
			if (IsResourceNode(nodeName, ref newName) || IsDesignerNode(nodeName, ref newName))
			{
				parentFormNode = FindParentFormNode(nodes, newName);
				if (parentFormNode != null)
				{
					nodes = parentFormNode.Nodes;
				}
			}

			result = nodes.Add(nodeName);

			if (parentFormNode != null)
			{
				// The parent's tag is FormNodeData here because FindParentFormNode replaced its
				// string tag; the child opens in code mode, with a path built from the form file's
				// directory and the child's own name.
				var nodeData = (FormNodeData)parentFormNode.Tag;
				result.Tag = new FormNodeData(
					nodeData.FormId,
					Path.Combine(Path.GetDirectoryName(nodeData.FileName), nodeName),
					FormOpenMode.Code);
			}

			result.Name = nodeName;
			result.ImageIndex = index;
			result.SelectedImageIndex = index;

			// A code file may adopt a designer sibling that is already present as its child.
			ProcessDesignNode(nodes, result);

			// -1 from GetImageIndex marks an unrecognised type. The extension's cached shell icon
			// is reused, or the icon is extracted from the file on disk, appended to the image
			// list and cached; a missing file leaves the node without an icon.
			if (result.ImageIndex < 0)
			{
				string extension = Path.GetExtension(file);

				if (!standardIcons.TryGetValue(extension, out index))
				{
					if (File.Exists(file))
					{
						Icon icon = Icon.ExtractAssociatedIcon(file);
						result.TreeView.ImageList.Images.Add(icon);
						icon.Dispose();
						index = result.TreeView.ImageList.Images.Count - 1;
						standardIcons.Add(extension, index);
					}
					else
					{
						index = -1;
					}
				}

				result.ImageIndex = index;
				result.SelectedImageIndex = index;
			}

			return result;
		}

		/// <summary>
		/// Removes the modified marker, so "App*\src" becomes "App\src" and expansion and selection
		/// survive the change.
		/// </summary>
		protected string GetFullPath(TreeNode node)
		{
			return node.FullPath.Replace("*", string.Empty);
		}

		/// <summary>
		/// Only expanded nodes are recorded and descended into, so an expanded node inside a
		/// collapsed parent is not remembered.
		/// </summary>
		protected virtual void BeforeRefresh(IList<string> list, TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				if (!node.IsExpanded)
				{
					continue;
				}

				list.Add(GetFullPath(node));
				BeforeRefresh(list, node.Nodes);
			}
		}

		/// <summary>
		/// Needs ExplorerTree to be set; the top and selected paths are stored in fields for
		/// AfterRefresh.
		/// </summary>
		protected virtual void BeforeRefresh(IList<string> list)
		{
			topNode = explorer.TopNode != null ? GetFullPath(explorer.TopNode) : string.Empty;
			selectedNode =
				explorer.SelectedNode != null ? GetFullPath(explorer.SelectedNode) : string.Empty;

			list.Clear();
			BeforeRefresh(list, explorer.Nodes);
		}

		/// <summary>
		/// The first node whose path matches the saved selection or top node wins; every node whose
		/// path was saved as expanded is expanded again.
		/// </summary>
		protected virtual void AfterRefresh(
			IList<string> list,
			TreeNodeCollection nodes,
			ref TreeNode selNode,
			ref TreeNode treeNode)
		{
			foreach (TreeNode node in nodes)
			{
				string text = GetFullPath(node);
				if (selNode == null && text == selectedNode)
				{
					selNode = node;
				}

				if (treeNode == null && text == topNode)
				{
					treeNode = node;
				}

				if (list.Contains(text))
				{
					node.Expand();
				}

				AfterRefresh(list, node.Nodes, ref selNode, ref treeNode);
			}
		}

		protected virtual void AfterRefresh(IList<string> list)
		{
			TreeNode topNode = null, selNode = null;
			AfterRefresh(list, explorer.Nodes, ref selNode, ref topNode);
			if (selNode != null)
			{
				explorer.SelectedNode = selNode;
			}

			// Root nodes are always expanded, whatever their state before the refresh; the top
			// node is restored only after all expansions are applied.
			foreach (TreeNode node in explorer.Nodes)
			{
				node.Expand();
			}

			if (topNode != null)
			{
				explorer.TopNode = topNode;
			}
		}

		protected virtual bool IsImageFile(string fileName)
		{
			return fileName.EndsWith(".png") ||
				fileName.EndsWith(".jpg") ||
				fileName.EndsWith(".jpeg") ||
				fileName.EndsWith(".gif") ||
				fileName.EndsWith(".bmp") ||
				fileName.EndsWith(".tiff") ||
				fileName.EndsWith(".jpe");
		}

		/// <summary>
		/// The Designer check must precede the plain extension check, because Form1.Designer.cs
		/// also ends in .cs; -1 tells BuildNode to fall back to the shell icon.
		/// </summary>
		protected virtual int GetImageIndex(string fileName)
		{
			int result = -1;

			if (IsImageFile(fileName))
			{
				return PictureImage;
			}

			if (fileName.EndsWith(".txt"))
			{
				return TextImage;
			}

			if (fileName.EndsWith(".settings"))
			{
				return SettingsImage;
			}

			if (fileName.EndsWith(".config"))
			{
				return ConfigImage;
			}

			if (fileName.EndsWith(string.Format("Designer.{0}", langExt)))
			{
				return FormResourceImage;
			}

			if (fileName.EndsWith(string.Format(".{0}", langExt)))
			{
				// Only "cs" maps to the C# class icon; any other language extension gets the VB
				// one.
				return langExt.Equals("cs") ? ClassImage : ClassImageVB;
			}

			return result;
		}

		/// <summary>
		/// Reduces a resource name to its form base name and strips one extra dotted part:
		/// "Form1.resx" and "Form1.de.resx" both give "Form1".
		/// </summary>
		protected virtual bool IsResourceNode(string nodeName, ref string newName)
		{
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
		/// With langExt "cs", "Form1.Designer.cs" gives "Form1".
		/// </summary>
		protected virtual bool IsDesignerNode(string nodeName, ref string newName)
		{
			string designerResourcesEnding = string.Format(".Designer.{0}", langExt);
			if (nodeName.EndsWith(designerResourcesEnding))
			{
				newName = nodeName.Replace(designerResourcesEnding, string.Empty);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the directory with a trailing slash, or an empty string for a bare file name;
		/// the slash lets BuildSyntaxTree build a directory URI from it.
		/// </summary>
		protected virtual string GetFilePath(string file)
		{
			string path = Path.GetDirectoryName(file);
			if (path != string.Empty)
			{
				path += "/";
			}

			return path;
		}

		protected virtual int FolderIcon(string folderName)
		{
			return !folderName.Equals("Properties") ? FolderCloseImage : PropertiesImage;
		}

		/// <summary>
		/// Reuses a child whose Name equals the folder name; otherwise appends a folder node tagged
		/// with the marker that IsFolderNode and GetFileNameFromNode recognise.
		/// </summary>
		protected virtual TreeNodeCollection GetFolder(TreeNodeCollection nodes, string folderName)
		{
			int index = nodes.IndexOfKey(folderName);
			if (index >= 0)
			{
				return nodes[index].Nodes;
			}

			TreeNode node = nodes.Insert(nodes.Count, folderName);
			node.Name = folderName;
			node.ImageIndex = FolderIcon(folderName);
			node.SelectedImageIndex = node.ImageIndex;
			node.Tag = StringConsts.FolderNode;
			return node.Nodes;
		}

		/// <summary>
		/// Looks up by node Name, which BuildNode and GetFolder set to the file or folder name.
		/// </summary>
		protected virtual TreeNode FindNode(TreeNodeCollection nodes, string nodeName)
		{
			int index = nodes.IndexOfKey(nodeName);
			return index >= 0 ? nodes[index] : null;
		}

		/// <summary>
		/// Matches the first node whose text, without its extension, equals the form base name. On
		/// the first match, the string path tag becomes design-mode FormNodeData, and a child named
		/// after the form is added to open the same file in code mode. Later matches find
		/// FormNodeData already there and only reset the icon.
		/// </summary>
		protected virtual TreeNode FindParentFormNode(TreeNodeCollection nodes, string nodeName)
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				TreeNode node = nodes[i];
				if (Path.GetFileNameWithoutExtension(node.Text).Equals(nodeName))
				{
					node.ImageIndex = FormClassImage;
					node.SelectedImageIndex = FormClassImage;
					var tag = node.Tag as string;
					if (tag != null)
					{
						if (node.Nodes.Count == 0)
						{
							var childNode = node.Nodes.Add(nodeName);
							childNode.Tag = new FormNodeData(tag, tag, FormOpenMode.Code);
							int imageIndex = GetImageIndex(tag);
							childNode.ImageIndex = imageIndex;
							childNode.SelectedImageIndex = imageIndex;
						}

						node.Tag = new FormNodeData(tag, tag, FormOpenMode.Design);
					}

					return node;
				}
			}

			return null;
		}

		/// <summary>
		/// For Resources.resx with a Resources.Designer sibling, moves that designer node under a
		/// newly added resources node, returned through node; otherwise returns false and leaves
		/// node unchanged.
		/// </summary>
		protected virtual bool ProcessResourcesNode(TreeNodeCollection nodes, string nodeName, ref TreeNode node)
		{
			bool res = false;

			if (nodeName.Equals("Resources.resx"))
			{
				TreeNode designerNode = FindNode(nodes, string.Format("Resources.Designer.{0}", langExt));

				if (designerNode != null)
				{
					designerNode.Remove();
					node = nodes.Add(nodeName);
					node.Name = nodeName;
					node.ImageIndex = ResourcesImage;
					node.SelectedImageIndex = ResourcesImage;
					node.Nodes.Add(designerNode);
					designerNode.ImageIndex = FormResourceImage;
					designerNode.SelectedImageIndex = FormResourceImage;
					return true;
				}
			}

			return res;
		}

		/// <summary>
		/// Only non-designer files ending in the language extension qualify; a designer sibling
		/// found by name is detached and re-added as the node's child.
		/// </summary>
		protected virtual void ProcessDesignNode(TreeNodeCollection nodes, TreeNode node)
		{
			if (node.Name.EndsWith(langExt) && !node.Name.Contains("Designer"))
			{
				string newName = Path.GetFileNameWithoutExtension(node.Name);
				var designerNode = FindNode(nodes, string.Format("{0}.Designer.{1}", newName, langExt));

				if (designerNode != null)
				{
					designerNode.Remove();
					node.Nodes.Add(designerNode);
				}
			}
		}

		/// <summary>
		/// Orders files so dependent files follow their main file: directories first, then base
		/// names, then extensions.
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
				// y is compared with x, so directories sort in descending, case-insensitive order.
				int res = string.Compare(Path.GetDirectoryName(y), Path.GetDirectoryName(x), StringComparison.InvariantCultureIgnoreCase);
				if (res == 0)
				{
					var n1 = Path.GetFileNameWithoutExtension(x);
					var n2 = Path.GetFileNameWithoutExtension(y);
					res = string.Compare(n1, n2, StringComparison.OrdinalIgnoreCase);
				}

				if (res == 0)
				{
					var e1 = GetExtension(x);
					var e2 = GetExtension(y);
					res = string.Compare(e1, e2, StringComparison.OrdinalIgnoreCase);
				}

				return res;
			}

			/// <summary>
			/// Treats ".Designer.&lt;ext&gt;" as one extension and the plain language extension as
			/// empty, so Form1.cs sorts ahead of other files with base name Form1, such as
			/// Form1.resx.
			/// </summary>
			string GetExtension(string file)
			{
				string res = Path.GetExtension(file);

				string designer = string.Format(".Designer.{0}", langExt);

				if (file.EndsWith(designer))
				{
					res = designer;
				}
				else if (res == "." + langExt)
				{
					return string.Empty;
				}


				return res;
			}
		}
	}
}

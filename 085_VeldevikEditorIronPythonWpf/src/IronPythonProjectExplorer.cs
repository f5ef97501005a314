/*
 * Builds the project explorer tree for Python projects and picks file icons. A rebuild snapshots
 * the tree state and clears the items. When a project is loaded, it adds one root item tagged with
 * the project object and named after the project, with an asterisk while the project has unsaved
 * changes. The root's children come from the base class's BuildSyntaxTree, and the tree state is
 * restored in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

using Veldevik.Editor.Common.Wpf;
using Veldevik.Syntax;

namespace Veldevik.Editor.IronPython.Wpf
{
    public class IronPythonProjectExplorer : DotNetProjectExplorer
    {
        protected override void BuildSyntaxTree(TreeView treeView)
        {
            IList<string> list = new List<string>();
            BeforeRefresh(list);
            try
            {
                treeView.Items.Clear();
                if (project != null)
                {
                    baseDir = Path.GetDirectoryName(project.ProjectFileName) + "/";
                    string name = !project.IsModified ? project.ProjectName :
                        project.ProjectName + "*";
                    var projectNode = BuildNode(
                        treeView.Items,
                        string.Empty,
                        name,
                        "PY_ProjectSENode_16x.png");
                    projectNode.Tag = project;
                    BuildSyntaxTree(projectNode);
                }
            }
            finally
            {
                AfterRefresh(list);
            }
        }

        protected override string GetImageIndex(string fileName)
        {
            // A file with the language extension gets the Python icon only when that extension is
            // py. All other files use the base class's choice.
            if (fileName.EndsWith(string.Format(".{0}", langExt)) && langExt.Equals("py"))
            {
                return "PY_16x.png";
            }

            return base.GetImageIndex(fileName);
        }
    }
}

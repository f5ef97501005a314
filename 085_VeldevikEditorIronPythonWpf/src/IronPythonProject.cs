/*
 * Defines a project type whose default extension is py and which treats only names ending in .py
 * as project files.
 */
using Veldevik.Common;
using Veldevik.Common.Projects;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Editor.IronPython.Wpf
{
    public class IronPythonProject : DotNetProject
    {
        public override string DefaultExtension => "py";

        protected override bool IsProjectFile(string fileName)
        {
            return fileName.EndsWith(".py");
        }
    }
}

/*
 * Loads C++ sources either from a single script file or from an MSBuild project file. In both
 * cases it points the host's module directory at bin\x64\Debug beside that file. For a project,
 * every ClCompile Include entry found under an ItemGroup becomes an absolute path in Files.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Veldevik.Scripter.Debugger.Dap.Cpp.Lldb
{
    public class CppScriptSource : ScriptSource
    {
        public CppScriptSource(IScriptRun scriptRun)
            : base(scriptRun)
        {
        }

        public override IScriptSource FromScriptFile(string fileName)
        {
            var directoryName = Path.GetDirectoryName(fileName);
            // Set before the base load, relative to the script file's own directory.
            ScriptRun.ScriptHost.ModulesDirectoryPath = Path.Combine(directoryName, @"bin\x64\Debug");
            return base.FromScriptFile(fileName);
        }

        protected override void LoadProject(string projectFileName)
        {
            if (!File.Exists(projectFileName))
            {
                throw new FileNotFoundException();
            }

            var doc = XDocument.Load(projectFileName);
            // Single throws unless the document has exactly one Project element in the 2003
            // MSBuild namespace. Only ItemGroup and ClCompile elements in that namespace are
            // matched.
            var nodes = doc
                .Descendants(XName.Get(@"Project", @"http://schemas.microsoft.com/developer/msbuild/2003"))
                .Single()
                .Descendants(XName.Get(@"ItemGroup", @"http://schemas.microsoft.com/developer/msbuild/2003"))
                .SelectMany(x => x.Descendants(XName.Get(@"ClCompile", @"http://schemas.microsoft.com/developer/msbuild/2003")));
            var nodeValues = nodes.Select(x => x.Attribute(@"Include").Value);

            var projectDirectory = Path.GetDirectoryName(projectFileName);

            // Cleared first, so loading a project replaces the file list instead of adding to it.
            Files.Clear();
            foreach (var value in nodeValues)
            {
                // Relative entries resolve against the project folder, so src\main.cpp under C:\p
                // becomes C:\p\src\main.cpp. Path.Combine keeps a rooted entry as given.
                Files.Add(Path.GetFullPath(Path.Combine(projectDirectory, value)));
            }

            ScriptRun.ScriptHost.ModulesDirectoryPath = Path.Combine(projectDirectory, @"bin\x64\Debug");
            ProjectName = Path.GetFileNameWithoutExtension(projectFileName);
        }
    }
}

namespace Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.Compilation
{
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Veldevik.Common;

    /// <summary>
    /// Compiles the sources of a Visual C++ project (.vcxproj) into a debuggable executable.
    /// </summary>
    public static class VisualStudioProjectCompiler
    {
        /// <summary>
        /// The project's ClCompile items, relative to its folder, are compiled into
        /// <paramref name="outputPath"/>.
        /// </summary>
        public static Result Compile(string projectFileName, string outputPath, VisualStudioInstallation installation)
        {
            if (!File.Exists(projectFileName))
                return Result.Fail($"Project file {projectFileName} not found.");

            var projectDirectory = Path.GetDirectoryName(Path.GetFullPath(projectFileName));
            var files = XDocument.Load(projectFileName)
                .Descendants()
                .Where(x => x.Name.LocalName == "ClCompile" && x.Attribute("Include") != null)
                .Select(x => Path.GetFullPath(Path.Combine(projectDirectory, x.Attribute("Include").Value)))
                .ToArray();

            return VisualStudioFilesCompiler.Compile(files, outputPath, installation);
        }
    }
}

using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Veldevik.Scripter.Debugger.Dap
{
    public partial class ScriptSource
    {
        /// <summary>
        /// Reads an MSBuild script project (such as a .pyproj): its Compile items become
        /// <see cref="Files"/>, resolved against the project folder, with the StartupFile property's
        /// file last; Reference items become <see cref="References"/>.
        /// </summary>
        protected virtual void LoadProject(string projectFileName)
        {
            var document = XDocument.Load(projectFileName);
            var projectDirectory = Path.GetDirectoryName(Path.GetFullPath(projectFileName));
            string FullPath(string include) => Path.GetFullPath(Path.Combine(projectDirectory, include));

            var startupFile = document.Descendants().FirstOrDefault(x => x.Name.LocalName == "StartupFile")?.Value;
            StartupFile = string.IsNullOrEmpty(startupFile) ? null : FullPath(startupFile);

            foreach (var item in document.Descendants().Where(x => x.Name.LocalName == "Compile"))
            {
                var include = (string)item.Attribute("Include");
                if (!string.IsNullOrEmpty(include) && !string.Equals(FullPath(include), StartupFile, System.StringComparison.OrdinalIgnoreCase))
                    files.Add(FullPath(include));
            }

            if (StartupFile != null)
                files.Add(StartupFile);

            foreach (var item in document.Descendants().Where(x => x.Name.LocalName == "Reference"))
                references.Add((string)item.Attribute("Include"));

            ProjectName = Path.GetFileNameWithoutExtension(projectFileName);
        }
    }
}

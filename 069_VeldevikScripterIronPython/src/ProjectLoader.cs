/*
 * Fills a ScriptSource from an XML project file. Load parses the file, then walks every node
 * depth-first and acts on element names alone, so where an element sits in the tree does not
 * matter. Compile adds files, Reference adds references, Import adds imports, and Name and
 * StartupFile set single values. Relative paths are taken against the project file's directory,
 * and that directory is finally added to the module search paths.
 */
using System.IO;
using System.Xml;

namespace Veldevik.Scripter.IronPython
{
    public class ProjectLoader
    {
        private readonly ScriptSource source;

        /// <summary>
        /// Kept so that relative Include, HintPath and StartupFile values can be resolved against
        /// the project's directory.
        /// </summary>
        private string projectFileName;

        public ProjectLoader(ScriptSource source)
        {
            this.source = source;
        }

        public void Load(string projectFileName)
        {
            this.projectFileName = projectFileName;
            var document = new XmlDocument();
            // XmlDocument.Load throws on a missing or malformed file, so in that case nothing is
            // added to the source.
            document.Load(projectFileName);

            if (document != null)
            {
                ProcessProjectNode(document);
            }

            // Added after the walk, so that scripts can import modules that sit next to the
            // project file.
            this.source.ModulesSearchPaths.Add(Path.GetDirectoryName(projectFileName));
        }

        private XmlNode FindNode(XmlNode node, string name)
        {
            // Searches direct children only, case-sensitive, and returns the first match or null.
            if (node.HasChildNodes)
            {
                foreach (XmlNode item in node.ChildNodes)
                {
                    if (string.Compare(item.Name, name) == 0)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        private bool ResolvePath(string reference, out string path)
        {
            path = reference;
            // A rooted path counts only if the file exists.
            if (Path.IsPathRooted(reference))
            {
                return new FileInfo(path).Exists;
            }

            if (!string.IsNullOrEmpty(this.projectFileName))
            {
                // A relative HintPath such as lib\a.dll in C:\p\app.pyproj becomes C:\p\lib\a.dll;
                // false is returned when that file is missing.
                path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(this.projectFileName), reference));
                if (Path.IsPathRooted(path) && new FileInfo(path).Exists)
                {
                    return true;
                }
            }

            return false;
        }

        private void ProcessProjectNode(XmlNode node)
        {
            if (node == null)
                return;
            XmlNode xmlnode;
            string fileName;

            switch (node.Name)
            {
                case "Compile":
                    xmlnode = node.Attributes.GetNamedItem("Include");
                    if (xmlnode != null)
                    {
                        // Path.Combine keeps a rooted Include as it is, and files are not checked
                        // for existence here.
                        fileName = Path.Combine(Path.GetDirectoryName(this.projectFileName), xmlnode.Value);
                        this.source.Files.Add(fileName);
                    }

                    break;
                case "Reference":
                    xmlnode = node.Attributes.GetNamedItem("Include");
                    if (xmlnode != null)
                    {
                        var reference = xmlnode.Value;
                        var n = FindNode(node, "HintPath");
                        // The HintPath replaces the Include value only when it points to an
                        // existing file; otherwise the Include value, often an assembly name, is
                        // stored as the reference.
                        if (n != null && ResolvePath(n.InnerText, out var path))
                        {
                            reference = path;
                        }

                        this.source.References.Add(reference);
                    }

                    break;
                case "Name":
                    // An empty Name element gives an empty project name.
                    this.source.ProjectName = node.FirstChild is null ? string.Empty : node.FirstChild.InnerText;
                    break;
                case "StartupFile":
                    // An empty StartupFile element sets an empty string, not null.
                    this.source.StartupFile = node.FirstChild is null
                        ? string.Empty
                        : Path.Combine(Path.GetDirectoryName(this.projectFileName), node.FirstChild.InnerText);
                    break;
                case "Import":
                    xmlnode = node.Attributes.GetNamedItem("Include");
                    if (xmlnode != null)
                    {
                        this.source.Imports.Add(xmlnode.Value);
                    }

                    break;
            }

            // Children are visited after the node itself, so every matching element anywhere in
            // the tree is processed. A Reference's HintPath child is visited too but matches no
            // case.
            if (node.HasChildNodes)
            {
                foreach (XmlNode item in node.ChildNodes)
                {
                    ProcessProjectNode(item);
                }
            }
        }
    }
}

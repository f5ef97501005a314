/*
 * Reads an MSBuild-style XML project file into a ScriptSource. Load parses the file, then
 * ProcessProjectNode walks every node depth-first. It maps Compile, Reference, Name, StartupFile
 * and Import elements onto the source wherever they sit in the tree. Finally the project's
 * directory is added to the module search paths. Relative paths are combined with the project
 * file's directory, which is why projectFileName is stored before the walk.
 */
using System.IO;
using System.Xml;

namespace Veldevik.Scripter.Python
{
    public class ProjectLoader
    {
        private readonly ScriptSource source;

        private string projectFileName;

        public ProjectLoader(ScriptSource source)
        {
            this.source = source;
        }

        public void Load(string projectFileName)
        {
            this.projectFileName = projectFileName;
            var doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the project file are not
            // fetched.
            doc.XmlResolver = null;
            doc.Load(projectFileName);

            if (doc != null)
                ProcessProjectNode(doc);

            // Appended after all elements are processed, so it follows any paths already in the
            // list.
            source.ModulesSearchPaths.Add(Path.GetDirectoryName(projectFileName));
        }

        private XmlNode FindNode(XmlNode node, string name)
        {
            // Checks direct children only, with a case-sensitive name match; the first match wins.
            if (node.HasChildNodes)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (string.Compare(child.Name, name) == 0)
                        return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Reports true only for an existing file. A rooted reference is checked as is, and a
        /// relative one is resolved against the project directory: ..\lib\a.dll for C:\p\x.pyproj
        /// gives C:\lib\a.dll. path may be set even when false is returned.
        /// </summary>
        private bool ResolvePath(string reference, out string path)
        {
            path = reference;
            if (Path.IsPathRooted(reference))
                return new FileInfo(path).Exists;

            if (!string.IsNullOrEmpty(projectFileName))
            {
                path = Path.GetFullPath(
                    Path.Combine(Path.GetDirectoryName(projectFileName), reference));
                if (Path.IsPathRooted(path) && new FileInfo(path).Exists)
                    return true;
            }

            return false;
        }

        private void ProcessProjectNode(XmlNode node)
        {
            if (node == null)
                return;

            // Names must match exactly, so an element with different casing is ignored.
            switch (node.Name)
            {
                case "Compile":
                    {
                        var attrib = node.Attributes.GetNamedItem("Include");
                        if (attrib != null)
                        {
                            // The file is not checked for existence; Include src\a.py in
                            // C:\p\x.pyproj becomes C:\p\src\a.py.
                            var fileName = Path.Combine(Path.GetDirectoryName(projectFileName), attrib.Value);
                            source.Files.Add(fileName);
                        }

                        break;
                    }

                case "Reference":
                    {
                        var attrib = node.Attributes.GetNamedItem("Include");

                        // .dll name
                        if (attrib != null)
                        {
                            var path = attrib.Value;

                            // Resolve <HintPath/> if it exists
                            var child = FindNode(node, "HintPath");
                            // HintPath replaces the Include name only when it points to an
                            // existing file; otherwise the bare Include value is added.
                            if (child != null && ResolvePath(child.InnerText, out string resolved))
                                path = resolved;
                            source.References.Add(path);
                        }

                        break;
                    }

                case "Name":
                    {
                        // An empty element yields an empty name, which leaves
                        // ScriptSource.HasProject false.
                        source.ProjectName =
                            node.FirstChild == null ? string.Empty : node.FirstChild.InnerText;
                        break;
                    }

                case "StartupFile":
                    {
                        // The path is relative to the project directory; an empty element gives an
                        // empty string.
                        source.StartupFile = node.FirstChild == null
                            ? string.Empty
                            : Path.Combine(Path.GetDirectoryName(projectFileName), node.FirstChild.InnerText);
                        break;
                    }

                case "Import":
                    {
                        var attrib = node.Attributes.GetNamedItem("Include");
                        if (attrib != null)
                            source.Imports.Add(attrib.Value);
                        break;
                    }
            }

            // Children are visited after the node itself, including those of matched elements such
            // as a Reference's HintPath.
            if (node.HasChildNodes)
            {
                foreach (XmlNode child in node.ChildNodes)
                    ProcessProjectNode(child);
            }
        }
    }
}

/*
 * Reads an XML project file and copies what it finds into a ScriptSource. Compile and StartupFile
 * paths are placed under the project's directory, Reference includes may be replaced by a HintPath
 * file that exists, and Import includes and the Name text are copied as they are. Load records the
 * project file name before parsing, because ResolvePath and the path joins in ProcessProjectNode
 * read it. It then walks every node of the document depth-first, and only the file overload also
 * adds the project directory to the module search paths.
 */
using Veldevik.Scripter.Python.License;
using System.IO;
using System.Xml;

namespace Veldevik.Scripter.Python
{
    public class ProjectLoader
    {
        /// <summary>
        /// Receives every value found; the loader only adds to its collections and sets its
        /// properties, and never clears anything.
        /// </summary>
        private readonly ScriptSource source;
        /// <summary>
        /// Set by both Load overloads before parsing; relative Compile, StartupFile and HintPath
        /// values are resolved against its directory.
        /// </summary>
        private string projectFileName;

        public ProjectLoader(ScriptSource source)
        {
            this.source = source;
        }

        public void Load(string projectFileName)
        {
            this.projectFileName = projectFileName;
            XmlDocument projDocument = new XmlDocument();
            // With no resolver, external DTDs and entities named in the project XML are not
            // fetched.
            projDocument.XmlResolver = null;
            projDocument.Load(projectFileName);

            if (projDocument is not null)
            {
                ProcessProjectNode(projDocument);
            }

            // Lets modules that sit next to the project file be found; the stream overload has no
            // such step.
            source.ModulesSearchPaths.Add(
                Path.GetDirectoryName(projectFileName));
        }

        public void Load(Stream? stream, string projectFileName)
        {
            this.projectFileName = projectFileName;
            XmlDocument projDocument = new XmlDocument();
            projDocument.XmlResolver = null;
            // A null stream parses nothing, but projectFileName is still recorded.
            if (stream is not null)
            {
                projDocument.Load(stream);
                if (projDocument is not null)
                {
                    ProcessProjectNode(projDocument);
                }
            }
        }

        /// <summary>
        /// Searches only the direct children, not deeper descendants, and returns the first whose
        /// name matches exactly, case included; null when there is none.
        /// </summary>
        private XmlNode? FindNode(XmlNode node, string name)
        {
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (string.Compare(childNode.Name, name) == 0)
                    {
                        return childNode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the path from a reference name.
        /// </summary>
        /// <param name="reference">
        /// The path or the name of the .dll or of the .py file.
        /// </param>
        /// <param name="path">Resulting FullName path.</param>
        /// <returns>True if successful.</returns>
        private bool ResolvePath(string reference, out string path)
        {
            // If nothing resolves, path is left holding either the reference itself or the joined
            // full path, and the false result tells the caller to ignore it.
            path = reference;
            if (Path.IsPathRooted(reference))
            {
                return new FileInfo(path).Exists;
            }

            if (!string.IsNullOrEmpty(projectFileName))
            {
                // Example: project C:\p\app.pyproj with hint ..\lib\a.dll gives C:\lib\a.dll,
                // because GetFullPath collapses the .. segment.
                path = Path.GetFullPath(
                    Path.Combine(Path.GetDirectoryName(projectFileName), reference));
                if (Path.IsPathRooted(path)
                    && new FileInfo(path).Exists)
                {
                    return true;
                }
            }

            return false;
        }

        private void ProcessProjectNode(XmlNode node)
        {
            if (node is null)
                return;
            // Names are matched case-sensitively; the document node and text nodes carry names
            // such as #document and #text, so they fall through to the recursion below.
            switch (node.Name)
            {
                case "Compile":
                    {
                        XmlNode? includeAttribute = node.Attributes!.GetNamedItem("Include");
                        if (includeAttribute is null)
                            break;
                        // Path.Combine returns Include unchanged when it is already rooted;
                        // otherwise it is placed under the project directory, and existence is not
                        // checked.
                        var fileName = Path.Combine(
                            Path.GetDirectoryName(projectFileName), includeAttribute.Value);

                        source.Files.Add(fileName);
                    }

                    break;
                case "Reference":
                    {
                        XmlNode? includeAttribute = node.Attributes!.GetNamedItem("Include");
                        if (includeAttribute is null)
                            break;
                        // The Include value stays the reference unless a HintPath child names a
                        // file that exists.
                        var reference = includeAttribute.Value;

                        // check if it's a relative path
                        // turn it into a full path
                        XmlNode? hintPath = FindNode(node, "HintPath");
                        if (hintPath is not null)
                        {
                            if (ResolvePath(hintPath.InnerText, out string fullName))
                                reference = fullName;
                        }

                        source.References.Add(reference);
                    }

                    break;
                case "Name":
                    // An element with no children, such as an empty Name, yields an empty string.
                    source.ProjectName = node.FirstChild is null ? string.Empty
                        : node.FirstChild.InnerText;
                    break;
                case "StartupFile":
                    source.StartupFile = node.FirstChild is null ? string.Empty
                        : Path.Combine(Path.GetDirectoryName(projectFileName),
                        node.FirstChild.InnerText);
                    break;
                case "Import":
                    {
                        {
                            XmlNode? includeAttribute
                                = node.Attributes!.GetNamedItem("Include");
                            if (includeAttribute is not null)
                                source.Imports.Add(includeAttribute.Value);
                        }
                    }

                    break;
            }

            // Children are visited even after a match, so elements are found at any depth.
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    ProcessProjectNode(childNode);
                }
            }
        }
    }
}

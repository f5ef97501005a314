/*
 * Reads an XML sample catalogue into the SampleData tree. The root element must be Configuration
 * and must contain a Pages element. Pages then nest recursively, and each page can have an Items
 * list. For every item, paths are resolved against the demo directory, and an executable path is
 * resolved against the data directory.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Linq;

namespace DemoExplorer
{
    static class SampleDataLoader
    {
        /// <summary>
        /// DemoDirectory is the root that sample and solution paths are combined with.
        /// DataDirectory is the folder where executables are expected.
        /// </summary>
        public class LoaderConfiguration
        {
            public LoaderConfiguration(string demoDirectory, string dataDirectory)
            {
                DemoDirectory = demoDirectory;
                DataDirectory = dataDirectory;
            }
            public string DemoDirectory { get; private set; }
            public string DataDirectory { get; private set; }
        }
        public static SampleData LoadSampleData(Stream stream, LoaderConfiguration configuration)
        {
            return LoadSampleData(XDocument.Load(stream), configuration);
        }

        /// <summary>
        /// Throws FormatException when the root has the wrong name or has no Pages child. Nothing
        /// else in the document is checked up front.
        /// </summary>
        private static SampleData LoadSampleData(XDocument document, LoaderConfiguration configuration)
        {
            XElement configElement = document.Root;

            if (configElement.Name != NodeNames.Configuration)
                throw new FormatException();

            XElement pagesElement = configElement.Element(NodeNames.Pages);
            if (pagesElement == null)
                throw new FormatException();
            
            return new SampleData(LoadChildPages(pagesElement, configuration));
        }

        /// <summary>
        /// Takes only direct Page children. Nested pages therefore sit straight inside their parent
        /// Page element, not inside a Pages wrapper.
        /// </summary>
        static SamplePage[] LoadChildPages(XElement parent, LoaderConfiguration configuration)
        {
            return parent.Elements(NodeNames.Page).Select(x => LoadPage(x, configuration)).ToArray();
        }
        static SampleInfo[] LoadChildItems(XElement parent, LoaderConfiguration configuration)
        {
            XElement itemsElement = parent.Element(NodeNames.Items);
            if (itemsElement == null)
                return new SampleInfo[0];
            // Items that LoadItem rejects (it returns null for them) are dropped silently, so the
            // array holds only the usable entries.
            return itemsElement.Elements(NodeNames.Item).Select(x => LoadItem(x, configuration)).Where(x => x != null).ToArray();
        }
        /// <summary>
        /// Returns null when the path attribute is missing. The solution attribute is also
        /// required: if it is absent, reading its Value throws.
        /// </summary>
        static SampleInfo LoadItem(XElement itemElement, LoaderConfiguration configuration)
        {
            XAttribute pathAttribute = itemElement.Attribute(ItemDataNames.Path);
            if (pathAttribute == null)
                return null;

            // Yields the trimmed text of a child element, or null when that element is absent.
            Func<string, string> getProperty = name => {
                var element = itemElement.Element(name);
                return element == null || element.Value == null ? null : element.Value.Trim();
            };

            SampleInfo result;

            // string.Format turns a null argument into an empty text. A missing Image therefore
            // gives "Images.", and a missing Executable with DataDirectory "data" gives
            // "data\.exe".
            result = new SampleInfo() {
                SamplePath = Path.Combine(configuration.DemoDirectory, pathAttribute.Value),
                SolutionPath = Path.Combine(configuration.DemoDirectory, itemElement.Attribute(ItemDataNames.Solution).Value),
                ImageFileName = string.Format("Images.{0}", getProperty(ItemDataNames.Image)),
                SampleName = getProperty(ItemDataNames.Name),
                ExecutablePath = string.Format(@"{0}\{1}.exe", configuration.DataDirectory, getProperty(ItemDataNames.Executable)),
                Caption = getProperty(ItemDataNames.Caption),
                Description = getProperty(ItemDataNames.Description),
                Note = getProperty(ItemDataNames.Note),

            };
            // The check is case-sensitive. For a solution path containing "Lsp" and Executable
            // "Srv", the result is "data\Lsp\Srv.exe".
            if (result.SolutionPath.Contains("Lsp"))
            {
                result.ExecutablePath = string.Format(@"{0}\Lsp\{1}.exe", configuration.DataDirectory, getProperty(ItemDataNames.Executable));
            }

            // Solutions containing "Dap" are also pointed at the Lsp subfolder.
            if (result.SolutionPath.Contains("Dap"))
            {
                result.ExecutablePath = string.Format(@"{0}\Lsp\{1}.exe", configuration.DataDirectory, getProperty(ItemDataNames.Executable));
            }
            // Mono starts a managed .exe named with backslashes but resolves its folder wrongly.
            result.ExecutablePath = result.ExecutablePath.Replace('\\', Path.DirectorySeparatorChar);

            // This path keeps the backslash, because the separator replacement above runs only on
            // ExecutablePath.
            result.ProjectPath = string.Format(@"{0}\{1}.csproj", result.SamplePath, result.SampleName);
            return result;
        }
        static SamplePage LoadPage(XElement pageElement, LoaderConfiguration configuration)
        {
            bool pagesFirst = false;
            // If TryParse fails it sets pagesFirst to false, so a bad value such as "yes" counts
            // as absent.
            if(pageElement.Attribute("pageFirst") != null)
            {
                Boolean.TryParse(pageElement.Attribute("pageFirst").Value, out pagesFirst);
            }
            // The name attribute is required, and reading it throws if it is missing.
            return new SamplePage(pageElement.Attribute("name").Value,
                LoadChildPages(pageElement, configuration),
                LoadChildItems(pageElement, configuration),
                pagesFirst);
        }

        /// <summary>
        /// XML element names are matched case-sensitively.
        /// </summary>
        class NodeNames
        {
            public const string Configuration = "Configuration";
            public const string Pages = "Pages";
            public const string Items = "Items";
            public const string Page = "Page";
            public const string Item = "Item";
        }
        /// <summary>
        /// path and solution are read as attributes of Item. The other names are read as child
        /// elements.
        /// </summary>
        class ItemDataNames
        {
            public const string Path = "path";
            public const string Solution = "solution";
            public const string Image = "Image";
            public const string Name = "Name";
            public const string Executable = "Executable";
            public const string Caption = "Caption";
            public const string Description = "Description";
            public const string Note = "Note";
        }
    }
}

/*
 * A read-only tree of pages, each holding nested pages and sample descriptions, with SampleData as
 * the root that holds the top-level pages. SampleDataLoader builds it from XML. After construction
 * only the SampleInfo entries can still be changed through their setters.
 */
namespace DemoExplorer
{
    class SampleData
    {
        public SampleData(SamplePage[] pages)
        {
            Pages = pages;
        }
        public SamplePage[] Pages { get; private set; }
    }
    /// <summary>
    /// A node of the tree: Pages holds its subpages and Items holds the samples listed on it.
    /// Either array can be empty, and the loader never makes them null.
    /// </summary>
    class SamplePage
    {
        public SamplePage(string name, SamplePage[] pages, SampleInfo[] items, bool pagesFirst)
        {
            Name = name;
            Pages = pages;
            Items = items;
            PagesFirst = pagesFirst;
        }
        /// <summary>
        /// Comes from the page element's pageFirst attribute, and is false when that attribute is
        /// missing or is not a valid Boolean.
        /// </summary>
        public bool PagesFirst { get; private set; }
        public string Name { get; private set; }
        public SamplePage[] Pages { get; private set; }
        public SampleInfo[] Items { get; private set; }
    }
    class SampleInfo
    {
        /// <summary>
        /// These defaults apply only until a setter runs. The loader assigns values that become
        /// null when the matching XML element is missing, for example Caption or Note.
        /// </summary>
        string caption = string.Empty;
        string samplePath = string.Empty;
        string sampleName = string.Empty;
        string description = string.Empty;
        string note = string.Empty;
        string runText = string.Empty;
        string buildFile = string.Empty;
        string imageFileName = string.Empty;
        /// <summary>
        /// Unlike the fields above, these start as null. The loader always sets both of them.
        /// </summary>
        string executablePath;
        string projectPath;
        public string Caption { get { return caption; } set { caption = value; } }
        public string SamplePath { get { return samplePath; } set { samplePath = value; } }
        public string SampleName { get { return sampleName; } set { sampleName = value; } }
        public string Description { get { return description; } set { description = value; } }
        public string Note { get { return note; } set { note = value; } }
        public string RunText { get { return runText; } set { runText = value; } }
        public string BuildFile { get { return buildFile; } set { buildFile = value; } }
        public string ImageFileName {
            get { return imageFileName; } 
            set {
                if (imageFileName == value)
                    return;
                imageFileName = value;
            } 
        }
        /// <summary>
        /// The loader sets this to the SamplePath folder plus SampleName with ".csproj", joined by
        /// a backslash.
        /// </summary>
        public string ProjectPath { get { return projectPath; } set { projectPath = value; } }
        public string SolutionPath { get; set; }
        public string ExecutablePath { get { return executablePath; } set { executablePath = value; } }
    }
}

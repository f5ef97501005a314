using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>
    /// One row of the find results view: a found range and the texts its columns show.
    /// </summary>
    public class FindResultData
    {
        public IFileRange? FileRange { get; set; }

        public string? File { get; set; }

        public int Line { get; set; }

        public string? Source { get; set; }

        public string? ImageUrl { get; set; }
    }
}

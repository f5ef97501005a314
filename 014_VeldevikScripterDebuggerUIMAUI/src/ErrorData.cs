using Veldevik.Scripter;

namespace Veldevik.Scripter.UI
{
    /// <summary>
    /// One row of the errors view: a compiler diagnostic and the texts its columns show.
    /// </summary>
    public class ErrorData
    {
        public ScriptCompilationDiagnostic Error { get; set; }

        public string? Code { get; set; }

        public string? Description { get; set; }

        public string? File { get; set; }

        public int Line { get; set; }

        public string? ImageUrl { get; set; }
    }
}

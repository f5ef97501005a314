namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// A one-shot breakpoint for Run To Cursor.
    /// </summary>
    public class RunToPositionBreakpoint
    {
        public RunToPositionBreakpoint(string filePath, int lineNumber)
        {
            FilePath = filePath;
            LineNumber = lineNumber;
        }

        public string FilePath { get; }

        public int LineNumber { get; }
    }
}

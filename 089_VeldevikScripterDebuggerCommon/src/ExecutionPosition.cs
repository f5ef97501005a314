namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// Where the debuggee is paused: a file and a line/column range (lines from 1).
    /// </summary>
    public class ExecutionPosition
    {
        public string File { get; set; }

        public int Line { get; set; }

        public int StartLine { get; set; }

        public int EndLine { get; set; }

        public int StartColumn { get; set; }

        public int EndColumn { get; set; }

        public override string ToString() => $"{File}({Line})";
    }
}

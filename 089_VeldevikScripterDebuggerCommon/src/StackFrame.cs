namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// One frame of the debuggee's call stack; Index 0 is the top frame.
    /// </summary>
    public class StackFrame
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public string File { get; set; }

        public int? Line { get; set; }

        public bool IsTop { get; set; }

        public bool IsManaged { get; set; }

        public bool IsMyCode { get; set; }

        public override string ToString() => Name;
    }
}

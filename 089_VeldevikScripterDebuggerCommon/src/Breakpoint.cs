namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// A line breakpoint in a file (lines from 1). Setting <see cref="Enabled"/> goes through the
    /// owning breakpoint list, which tells the debugger and raises its events.
    /// </summary>
    public class Breakpoint
    {
        private bool enabled = true;

        public Breakpoint(IScriptBreakpoints owner, string filePath, int lineNumber)
        {
            Owner = owner;
            FilePath = filePath;
            LineNumber = lineNumber;
        }

        /// <summary>
        /// Gets the breakpoint list that holds this breakpoint.
        /// </summary>
        public IScriptBreakpoints Owner { get; }

        public string FilePath { get; }

        public int LineNumber { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the debugger stops here.
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                Owner?.EnableBreakpoint(this, value);
            }
        }

        public override string ToString() => $"{FilePath}({LineNumber})";
    }
}

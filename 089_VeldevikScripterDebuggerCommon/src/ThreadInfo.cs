namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// A thread of the debuggee.
    /// </summary>
    public class ThreadInfo
    {
        public int ThreadId { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is the thread the debugger shows.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the file of the thread's top frame.
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// Gets or sets the line of the thread's top frame, if known.
        /// </summary>
        public int? Line { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the thread has no frames of script code.
        /// </summary>
        public bool HasNoManagedFrames { get; set; }

        public override string ToString() => Title;
    }
}

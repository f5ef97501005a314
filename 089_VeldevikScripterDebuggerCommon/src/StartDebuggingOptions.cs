namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// How a debugging session starts: where it breaks and what it runs.
    /// </summary>
    public class StartDebuggingOptions
    {
        /// <summary>
        /// Gets new default options (break on unhandled exceptions only).
        /// </summary>
        public static StartDebuggingOptions Default => new StartDebuggingOptions();

        /// <summary>
        /// Gets or sets a value indicating whether to pause on the first line of the script.
        /// </summary>
        public bool BreakOnStart { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to pause where an exception is raised.
        /// </summary>
        public bool BreakOnExceptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to pause on an exception the script does not handle.
        /// </summary>
        public bool BreakOnUnhandledExceptions { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether code outside the script's own files is debugged too.
        /// </summary>
        public bool DisableJustMyCode { get; set; }

        /// <summary>
        /// Gets or sets the function to run instead of the whole script.
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// Gets or sets the arguments of <see cref="MethodName"/>.
        /// </summary>
        public object[] MethodArgs { get; set; }
    }
}

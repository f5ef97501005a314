namespace Veldevik.Scripter.Debugger.Python
{
    /// <summary>
    /// Contains options for debugging the Python script.
    /// Used as parameters for <see cref="PythonScriptDebugger.Run(PythonStartDebuggingOptions)"/> method.
    /// </summary>
    public class PythonStartDebuggingOptions : StartDebuggingOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether to disable debugging of Python for
        /// file names containing folder python39/lib.
        /// </summary>
        public bool DisablePythonLibraryCode { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonStartDebuggingOptions"/> class.
        /// </summary>
        public PythonStartDebuggingOptions()
        {
            // The base class defaults are overridden here, so a plain new instance breaks on
            // exceptions and steps into non-user and library code paths filtered only by the flags
            // below.
            BreakOnExceptions = true;
            DisableJustMyCode = true;
            // Repeats the initializer value, so it stays true even if the property initializer
            // changes.
            DisablePythonLibraryCode = true;
        }

        /// <summary>
        /// Gets default Python script debugging parameters.
        /// </summary>
        public static PythonStartDebuggingOptions Default
        {
            get
            {
                // Returns a new instance on each call, so callers can change it without affecting
                // other users of the default.
                return new PythonStartDebuggingOptions() { BreakOnExceptions = true };
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to run the script synchronously.
        /// If not set, <see cref="PythonScriptDebugger.Run(PythonStartDebuggingOptions)"/>
        /// method will always return immediately.
        /// </summary>
        public bool RunSynchronously { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to break script execution when some unhandled
        /// exceptions are in the stdlib.
        /// Default value is <c>false</c>, exceptions in the stdlib are not breaked on.
        /// </summary>
        public bool BreakOnLibraryExceptions { get; set; }
    }
}

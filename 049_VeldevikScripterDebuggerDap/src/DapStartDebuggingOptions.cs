namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Represents options for starting debugging using the Debug Adapter Protocol (DAP).
    /// </summary>
    public class DapStartDebuggingOptions : StartDebuggingOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DapStartDebuggingOptions"/> class.
        /// </summary>
        public DapStartDebuggingOptions()
        {
            // Exceptions break by default even for callers using the constructor; only the Default
            // instance also sets BreakOnStart.
            BreakOnExceptions = true;
        }

        /// <summary>
        /// Gets the default instance of <see cref="DapStartDebuggingOptions"/>.
        /// </summary>
        public static DapStartDebuggingOptions Default => new()
        {
            BreakOnStart = true,
            BreakOnExceptions = true,
        };
    }
}

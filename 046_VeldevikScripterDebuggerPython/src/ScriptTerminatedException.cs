using System;

namespace Veldevik.Scripter.Debugger.Python
{
    /// <summary>
    /// Exception raised to terminate script execution.
    /// </summary>
    public class ScriptTerminatedException : OperationCanceledException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptTerminatedException"/> class.
        /// </summary>
        public ScriptTerminatedException()
        {
        }
    }
}

using System;

namespace Veldevik.Scripter.Debugger.IronPython
{
    /// <summary>
    /// Represents errors that occur when a script is terminated during debugging.
    /// </summary>
    public class ScriptTerminatedException : OperationCanceledException
    {
        /// <summary>
        /// Initializes the <see cref="ScriptTerminatedException"/> object.
        /// </summary>
        public ScriptTerminatedException()
        {
        }
    }
}

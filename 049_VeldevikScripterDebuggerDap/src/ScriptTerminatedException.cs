using System;

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Deriving from OperationCanceledException lets code that catches cancellation also catch
    /// termination.
    /// </summary>
    public class ScriptTerminatedException : OperationCanceledException
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public ScriptTerminatedException()
            : base()
        {
        }
    }
}

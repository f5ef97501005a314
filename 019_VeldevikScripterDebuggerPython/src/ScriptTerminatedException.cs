using System;
using System.Linq;
using Veldevik.Common;
using Veldevik.Scripter.Common;

namespace Veldevik.Scripter.Debugger.Python
{
    /// <summary>
    /// Exception that is thrown when the code execution was aborted from outside.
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

using Veldevik.Common;
using Veldevik.Common.Python;
using Veldevik.Scripter;
using Veldevik.Scripter.Common;
using Veldevik.Scripter.Debugger;
#if IMPORT_PYTHON
using Python.Runtime;
#endif

namespace Veldevik.Scripter.Debugger.Python
{
    /// <summary>
    /// The start debugging options.
    /// </summary>
    public class PythonStartDebuggingOptions : StartDebuggingOptions
    {
        /// <summary>
        /// Controls whether debugging is disabled in Python's library code.
        /// </summary>
        /// <value><see langword="true"/> to disable debugging in Python's library code; otherwise <see langword="false"/>.</value>
        public bool DisablePythonLibraryCode { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonStartDebuggingOptions"/> class.
        /// </summary>
        public PythonStartDebuggingOptions()
        {
            BreakOnExceptions = true;
            DisableJustMyCode = true;
            DisablePythonLibraryCode = true;
        }

        /// <summary>
        /// Gets the default options.
        /// </summary>
        /// <value>The default options.</value>
        public static PythonStartDebuggingOptions Default
        {
            get
            {
                return new PythonStartDebuggingOptions {
                    BreakOnExceptions  = true,
                };
            }
        }

        /// <summary>
        /// Controls whether debugging has to be executed synchronously.
        /// </summary>
        /// <value><see langword="true"/> to execute debug code synchronously; otherwise <see langword="false"/>.</value>
        public bool RunSynchronously { get; set; }

        /// <summary>
        /// Controls whether library exceptions must be broken by the debugger.
        /// </summary>
        /// <value><see langword="true"/> to break library exceptions; otherwise <see langword="false"/>.</value>
        public bool BreakOnLibraryExceptions { get; set; }
    }
}

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

using Veldevik.Common.TypeScript;
using Veldevik.Scripter.Common;
using Veldevik.Scripter.TypeScript;

namespace Veldevik.Scripter.Debugger.TypeScript
{
    /// <summary>
    /// Represents options for starting the debugging process in TypeScript.
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "We want this.")]
    public class TypeScriptStartDebuggingOptions : StartDebuggingOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether to run synchronously.
        /// <para>
        /// Runs synchronously, outputting information for each line number that is run plus
        /// all variables on that line. String interpolation is not supported in synchronous run mode.
        /// </para>
        /// <para>
        /// When running asynchronously, output values do not need to be evaluted until the value
        /// is displayed, however the expressions are kept in line until that point.
        /// It is possible with asynchronous runs that a value will show up as an undefined in the log.
        /// </para>
        /// </summary>
        public bool RunSynchronously { get; set; }
    }
}

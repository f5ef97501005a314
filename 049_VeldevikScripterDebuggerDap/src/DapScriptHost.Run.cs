using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Runs the script's built module as its own process; the debug adapter starts it the same way
    /// when debugging.
    /// </summary>
    public partial class DapScriptHost
    {
        /// <summary>
        /// Finds the referenced assemblies of the script source.
        /// </summary>
        public override IList<string> ResolveReferences(IList<string> unresolvedReferences)
        {
            return ResolveReferencePaths(Source.References, unresolvedReferences);
        }

        /// <summary>
        /// Runs the module at <see cref="ScriptHost.ExecutableModulePath"/> and returns its exit code.
        /// </summary>
        protected override object RunCore()
        {
            lock (syncObject)
            {
                return RunProcessCore(ScriptRun, ExecutableModulePath, null, true);
            }
        }

        /// <summary>
        /// A script running in another process has no functions this process can call.
        /// </summary>
        protected override object RunFunctionCore(string function, object[] args)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts the module with the arguments joined by spaces; returns its exit code when waiting,
        /// else 0.
        /// </summary>
        protected override int RunProcessCore(IScriptRun scriptRun, string assemblyLocation, object[] args, bool wait)
        {
            using var process = Process.Start(new ProcessStartInfo
            {
                UseShellExecute = false,
                FileName = assemblyLocation,
                Arguments = args == null ? string.Empty : string.Join(" ", args.Select(x => x?.ToString())),
            });

            if (!wait)
            {
                return 0;
            }

            process.WaitForExit();
            return process.ExitCode;
        }
    }
}

using System;

namespace Veldevik.Scripter
{
    /// <summary>
    /// Arguments of a script run's ScriptError event: the diagnostics of a failed compilation.
    /// </summary>
    public class ScriptErrorEventArgs : EventArgs
    {
        public ScriptErrorEventArgs(ScriptCompilationDiagnostic[] errors)
        {
            Errors = errors ?? new ScriptCompilationDiagnostic[0];
        }

        /// <summary>
        /// Gets the diagnostics.
        /// </summary>
        public ScriptCompilationDiagnostic[] Errors { get; }
    }
}

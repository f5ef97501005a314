using System;
using Veldevik.Scripter;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents result for the <see cref="ErrorsPanel.ErrorClick" /> event.
    /// </summary>
    public class ErrorClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets <see cref="ScriptCompilationDiagnostic"/> error, on which user did double click.
        /// </summary>
        public ScriptCompilationDiagnostic? Error { get; set; } = null;
    }
}

using System;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents result for the <see cref="CallStackPanel.CallStackClick" /> event.
    /// </summary>
    public class CallStackClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets call stack item, which was clicked.
        /// </summary>
        public StackFrame? StackFrame { get; set; } = null;
    }
}

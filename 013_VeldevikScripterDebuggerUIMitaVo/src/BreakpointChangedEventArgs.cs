using System;
using System.Collections.Generic;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents result for the <see cref="IDebuggerBreakpointsPanel.BreakpointChanged" /> event.
    /// </summary>
    public class BreakpointChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets changed breakpoint.
        /// </summary>
        public Breakpoint? Breakpoint { get; set; } = null;

        /// <summary>
        /// Gets or sets all breakpoints list.
        /// </summary>
        public IList<Breakpoint>? Breakpoints { get; set; } = null;
    }
}

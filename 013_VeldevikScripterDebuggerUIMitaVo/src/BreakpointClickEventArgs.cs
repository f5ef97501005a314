using System;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents result for the <see cref="BreakpointsPanel.BreakpointClick" /> event.
    /// </summary>
    public class BreakpointClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a clicked <see cref="Breakpoint"/>.
        /// </summary>
        public Breakpoint? Breakpoint { get; set; }
    }
}

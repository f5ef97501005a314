using System;
using System.ComponentModel;

using Veldevik.Scripter.Debugger.UI.MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>
    /// Control for showing the list of breakpoints: hosts the toolkit's breakpoints panel.
    /// </summary>
    public class BreakpointsView : DebuggerContentView, IDebuggerBreakpointsPanel
    {
        private readonly BreakpointsPanel panel;

        /// <summary>
        /// Initializes a new instance of the <see cref="BreakpointsView"/> class.
        /// </summary>
        public BreakpointsView()
        {
            panel = new BreakpointsPanel();
            Control = panel;
        }

        /// <summary>
        /// Occurs when user navigates to a breakpoint.
        /// </summary>
        public event EventHandler<BreakpointClickEventArgs>? BreakpointClick
        {
            add => panel.BreakpointClick += value;
            remove => panel.BreakpointClick -= value;
        }

        /// <summary>
        /// Gets or sets the debugger whose breakpoints are listed.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase? Debugger
        {
            get => panel.Debugger;
            set => panel.Debugger = value;
        }

        /// <summary>
        /// Gets the toolkit's breakpoints panel shown by this view.
        /// </summary>
        [Browsable(false)]
        public BreakpointsPanel BreakpointsPanel => panel;
    }
}

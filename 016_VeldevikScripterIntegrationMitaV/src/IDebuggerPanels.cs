using System;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.MitaVo;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// Represents a container for all debugger panels (MitaVo). It tells which panel is active and
    /// brings one forward.
    /// </summary>
    public interface IDebuggerPanels
    {
        /// <summary>
        /// Occurs when another panel becomes the active one.
        /// </summary>
        event EventHandler? ActivePanelChanged;

        /// <summary>
        /// Gets or sets the debugger the panels show.
        /// </summary>
        IScriptDebuggerBase? Debugger { get; set; }

        IDebuggerOutputPanel? Output { get; }

        IDebuggerErrorsPanel? Errors { get; }

        IDebuggerFindResultsPanel? FindResults { get; }

        IDebuggerThreadsPanel? Threads { get; }

        IDebuggerWatchesPanel? Watches { get; }

        IDebuggerLocalsPanel? Locals { get; }

        IDebuggerCallStackPanel? CallStack { get; }

        IDebuggerBreakpointsPanel? Breakpoints { get; }

        /// <summary>
        /// Gets a value that indicates whether a panel of the given kinds is the active one.
        /// </summary>
        bool IsPanelActive(DebuggerPanelKinds panel);

        /// <summary>
        /// Brings the panel of the given kind forward.
        /// </summary>
        void FocusPanel(DebuggerPanelKinds panel);
    }
}

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Exposes debugger tool windows.
    /// </summary>
    public interface IDebuggerPanels
    {
        /// <summary>
        /// Event which is raised when active panels collection is changed.
        /// </summary>
        event System.EventHandler ActivePanelsChanged;

        /// <summary>
        /// Gets Output panel.
        /// </summary>
        Debugger.UI.Wpf.Output Output { get; }

        /// <summary>
        /// Gets Errors panel.
        /// </summary>
        Debugger.UI.Wpf.Errors Errors { get; }

        /// <summary>
        /// Gets Find results panel.
        /// </summary>
        Editor.Common.Wpf.FindResults FindResults { get; }

        /// <summary>
        /// Gets Threads panel.
        /// </summary>
        Debugger.UI.Wpf.Threads Threads { get; }

        /// <summary>
        /// Gets Watches panel.
        /// </summary>
        Debugger.UI.Wpf.Watches Watches { get; }

        /// <summary>
        /// Gets Locals panel.
        /// </summary>
        Debugger.UI.Wpf.Locals Locals { get; }

        /// <summary>
        /// Gets Call stack panel.
        /// </summary>
        Debugger.UI.Wpf.CallStack CallStack { get; }

        /// <summary>
        /// Gets Breakpoints panel.
        /// </summary>
        Debugger.UI.Wpf.Breakpoints Breakpoints { get; }

        /// <summary>
        /// Checks whether the given debugger panel is active.
        /// </summary>
        /// <param name="panel">The panel to check.</param>
        /// <returns>If the debugger panel is active, returns <see langword="true"/>, otherwise returns <see langword="false"/>.</returns>
        bool IsPanelActive(DebuggerPanelKinds panel);

        /// <summary>
        /// Activates the given debugger panel.
        /// </summary>
        void FocusPanel(DebuggerPanelKinds panel);
    }
}

using System;
using System.Windows.Forms;

using Veldevik.Common;

using Veldevik.Editor.Common;
using Veldevik.Scripter.Debugger.UI;

namespace Veldevik.Scripter.Integration
{
    /// <summary>
    /// Represents a container for all debugger panels. This interface handles
    /// mechanisms required to track visibility of debug panels.
    /// </summary>
    public interface IDebuggerPanels
    {
        /// <summary>
        /// Occurs when any of existing panels goes from visible
        /// state to invisible or told other way around.
        /// </summary>
        event EventHandler ActivePanelsChanged;

        /// <summary>
        /// Gets <see cref="Output"/> panel object.
        /// </summary>
        Output Output { get; }

        /// <summary>
        /// Gets <see cref="Errors"/> panel object.
        /// </summary>
        Errors Errors { get; }

        /// <summary>
        /// Gets <see cref="FindResults"/> panel object.
        /// </summary>
        FindResults FindResults { get; }

        /// <summary>
        /// Gets <see cref="Threads"/> panel object.
        /// </summary>
        Threads Threads { get; }

        /// <summary>
        /// Gets <see cref="Watches"/> panel object.
        /// </summary>
        Watches Watches { get; }

        /// <summary>
        /// Gets <see cref="Locals"/> panel object.
        /// </summary>
        Locals Locals { get; }

        /// <summary>
        /// Gets <see cref="CallStack"/> panel object.
        /// </summary>
        CallStack CallStack { get; }

        /// <summary>
        /// Gets <see cref="Breakpoints"/> panel object.
        /// </summary>
        Breakpoints Breakpoints { get; }

        /// <summary>
        /// Gets a value that indicates whether given <see cref="DebuggerPanelKinds"/>
        /// are active or not.
        /// </summary>
        /// <param name="panel">A mask that contains panel kinds to test.</param>
        /// <returns><c>true</c> if any of panels that are set in <c>panel</c>
        /// parameter are visible; otherwise <c>false</c>.</returns>
        bool IsPanelActive(DebuggerPanelKinds panel);

        /// <summary>
        /// Focuses visible panel specified in <c>panel</c> parameter.
        /// </summary>
        /// <param name="panel">Panel to focus.</param>
        void FocusPanel(DebuggerPanelKinds panel);
    }
}

// WPF flavour of 057's IDebugEdit: the same members over 051's WPF IScriptEdit; Focus() is UIElement.Focus
// (the WinForms flavour takes it from IControl).
using System;

using Veldevik.Editor.Common.Wpf;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.Wpf;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Interface for <see cref="ICodeEdit" /> that supports script debugging.
    /// </summary>
    /// <remarks>
    /// This interface provides most of the debugger-related GUI for <see cref="ICodeEdit" />.
    /// It can be mixed in with other Interfaces and set as <see cref="IDebugEditContainer" />'s
    /// <see cref="IDebugEditContainer.Editors" /> property.
    /// </remarks>
    public interface IDebugEdit : IScriptEdit
    {
        /// <summary>
        /// Moves the keyboard focus to the editor (WPF UIElement.Focus; the WinForms flavour has it from IControl).
        /// </summary>
        bool Focus();

        /// <summary>
        /// Occurs when breakpoint setting is toggled at current position.
        /// </summary>
        event EventHandler BreakpointToggle;

        /// <summary>
        /// Occurs when the user requests to set the current statement
        /// as the next statement to execute.
        /// </summary>
        event EventHandler SetNextStatement;

        /// <summary>
        /// Occurs when the user requests to go to a definition of a given symbol.
        /// </summary>
        event EventHandler GotoDefinition;

        /// <summary>
        /// Occurs when the user requests to find all references of a given symbol.
        /// </summary>
        event EventHandler FindAllReferences;

        /// <summary>
        /// Occurs when the user requests to find all implementations of a given symbol.
        /// </summary>
        event EventHandler FindAllImplementations;

        /// <summary>
        /// Occurs when the user requests to add a given variable to Watches.
        /// </summary>
        event EventHandler<AddToWatchClickEventArgs> AddToWatchClick;

        /// <summary>
        /// Gets/sets an instance of <see cref="IDebugger" />.
        /// </summary>
        IScriptDebuggerBase Debugger
        {
            // Expected to match the container's Debugger, which the container assigns to every
            // editor it creates.
            get;
            set;
        }

        /// <summary>
        /// Gets/sets a set of <see cref="AllowedActions" /> values
        /// that determine what actions in debugger are possible.
        /// </summary>
        AllowedActions AllowedActions
        {
            // A flags value, so commands combine: BreakpointToggle | GotoDefinition gives 1 | 4 =
            // 5, and None (0) allows no command.
            get;
            set;
        }

        /// <summary>
        /// Called when the debugger has stopped the program at the current location
        /// to perform some interaction with the user.
        /// </summary>
        /// <param name="executionPos">Point at which the debugger has stopped.</param>
        void ExecutionStopped(ExecutionPosition executionPos);

        /// <summary>
        /// Clears the 'Current statement' and 'Exception' markers
        /// from the edit control.
        /// </summary>
        /// <param name="executionPos">The last execution point.</param>
        void ClearDebugStyles(ExecutionPosition executionPos);

        /// <summary>
        /// Called when the current stack frame returns to caller.
        /// </summary>
        /// <param name="stackFrame">The switched frame before
        /// current stack frame return.</param>
        void ClearStackFrame(StackFrame stackFrame);

        /// <summary>
        /// Called when the debugger switches to a new stack frame,
        /// which may cause editor control to change its position and view.
        /// </summary>
        /// <param name="stackFrame">The new stack frame.</param>
        /// <param name="executionPos">The last execution point.</param>
        void SwitchStackFrame(StackFrame stackFrame,
            ExecutionPosition executionPos);

        /// <summary>
        /// Called when any breakpoint property changes state.
        /// </summary>
        /// <param name="breakpoint">The changed breakpoint.</param>
        void BreakpointStateChanged(Breakpoint breakpoint);

        /// <summary>
        /// Called when breakpoint was deleted.
        /// </summary>
        /// <param name="breakpoint">The deleted breakpoint.</param>
        void BreakpointDeleted(Breakpoint breakpoint);

        /// <summary>
        /// Called when there is a need to update all string with respect
        /// to CultureInfo.CurrentUICulture.
        /// </summary>
        void Localize();
    }
}

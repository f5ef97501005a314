/*
 * Sets which Debug menu items are enabled and routes their clicks to command handlers.
 * UpdateDebugButtonsVisibility looks only at the allowed-command flags, while UpdateDebugButtons
 * also narrows them by debugger state. Each click handler first offers the action to
 * CommandsListener and falls back to defaultCommands when there is no listener or it does not
 * return true. Actions that may begin a session raise the pre-startup hooks before the start or
 * step command is sent.
 */
using System;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    public partial class DebugMenu
    {
        /// <summary>
        /// Despite its name this sets IsEnabled, not visibility, and each item follows only its own
        /// flag in allowedDebuggerCommands. When the debugger is assigned, UpdateDebugButtons runs
        /// right after and narrows the result by state; when only the flags change,
        /// OnAllowedDebuggerCommandsChanged calls this alone, so state is not checked then.
        /// </summary>
        void UpdateDebugButtonsVisibility()
        {
            StartDebugMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.Start) != 0);
            StartWithoutDebugMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.StartWithoutDebug) != 0);
            StopDebugMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.Stop) != 0);
            CompileMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.Compile) != 0);
            DebugBreakMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.Break) != 0);
            StepIntoMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.StepInto) != 0);
            StepOverMenuIem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.StepOver) != 0);
            StepOutMenuIem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.StepOut) != 0);
            EvaluateMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.EvaluateExpression) != 0);
            RunToCursorMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.RunToCursor) != 0);
        }

        /// <summary>
        /// Raises DebuggerPreStartup for every subscriber first. It then offers PreStartup to
        /// CommandsListener, and the default handler runs only when no listener is set or the
        /// listener returns false.
        /// </summary>
        void InvokePreStartup()
        {
            DebuggerPreStartup?.Invoke(this, EventArgs.Empty);
            // The lifted comparison is false both when CommandsListener is null and when it
            // returns false, so either case falls through to the default.
            if(!(CommandsListener?.PreStartup() == true))
            {
                defaultCommands.PreStartup();
            }
        }

        /// <summary>
        /// Recomputes enablement and the start item's caption from the debugger state; with no
        /// debugger, state is treated as None. An item the allowed flags forbid stays disabled.
        /// </summary>
        void UpdateDebugButtons()
        {
            var state = Debugger?.State ?? DebuggerState.None;
            CompileMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.Compile) != 0) &&
                Debugger != null && ((state == DebuggerState.None));
            // Start also serves as Continue, so it stays enabled at a break. For example, state
            // Break with Start allowed and a debugger set gives true, while Running gives false.
            StartDebugMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.Start) != 0) &&
                Debugger != null && ((state == DebuggerState.None) || (state == DebuggerState.Break));
            StartWithoutDebugMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.StartWithoutDebug) != 0) &&
                Debugger != null && ((state == DebuggerState.None));
            // Any state other than None shows the Continue caption, including Running and Startup.
            if (state == DebuggerState.None)
                StartDebugMenuItem.Text = StringConsts.DebuggerStart;
            else
                StartDebugMenuItem.Text = StringConsts.DebuggerContinue;
            // Stop, Break, Step Out, Evaluate and Run To Cursor do not check Debugger for null, so
            // they rely on state alone, besides their allowed flag.
            StopDebugMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.Stop) != 0) &&
                                          (state != DebuggerState.None) &&
                                          (state != DebuggerState.Stopping);
            DebugBreakMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.Break) != 0) && (state == DebuggerState.Running);
            // In state None, stepping is offered only when the debugger reports the BreakOnStart
            // capability. At a break it does not depend on that capability.
            var supportsStep = Debugger != null && ((Debugger.Capabilities & DebuggerCapabilities.BreakOnStart) != 0);
            // The chained assignment gives both step items the same state-based value, and the
            // next two lines mask it with each item's own flag. For example, at Break with
            // StepInto allowed and StepOver not allowed, only Step Into stays enabled.
            StepOverMenuIem.IsEnabled = StepIntoMenuItem.IsEnabled =
                                            Debugger != null &&
                                            ((state == DebuggerState.Break) ||
                                             ((state == DebuggerState.None) && supportsStep));
            StepIntoMenuItem.IsEnabled &= ((allowedDebuggerCommands & AllowedDebuggerCommands.StepInto) != 0);
            StepOverMenuIem.IsEnabled &= ((allowedDebuggerCommands & AllowedDebuggerCommands.StepOver) != 0);

            StepOutMenuIem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.StepOut) != 0) && (state == DebuggerState.Break);
            EvaluateMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.EvaluateExpression) != 0) && (state == DebuggerState.Break);
            // State is None whenever no debugger is set, so this item can be enabled without a
            // debugger.
            RunToCursorMenuItem.IsEnabled = ((allowedDebuggerCommands & AllowedDebuggerCommands.RunToCursor) != 0) &&
                                            ((state == DebuggerState.Break) || (state == DebuggerState.None));
        }

        /// <summary>
        /// Every click handler below uses the same pattern: the listener gets the first chance, and
        /// defaultCommands runs unless the listener returned true.
        /// </summary>
        void CompileMenuItem_Click()
        {
            if (!(CommandsListener?.Compile() == true))
                defaultCommands.Compile();
        }

        /// <summary>
        /// Once the debugger reports IsStarted, the item acts as Continue. Otherwise it starts a
        /// new session.
        /// </summary>
        void StartDebugMenuItem_Click()
        {
            if (Debugger?.IsStarted == true)
            {
                if (!(CommandsListener?.Continue() == true))
                    defaultCommands.Continue();
            }
            else
            {
                // A click while the debugger is still in Startup is ignored, so the pre-startup
                // hooks and Start are not run twice for one launch.
                if (Debugger?.State == DebuggerState.Startup)
                    return;

                InvokePreStartup();

                if (!(CommandsListener?.Start() == true))
                    defaultCommands.Start();
            }
        }

        void StartWithoutDebugMenuItem_Click()
        {
            // This has the same Startup guard as the start item, so the hooks do not fire again
            // during a launch.
            if (Debugger?.State == DebuggerState.Startup)
                return;

            InvokePreStartup();

            if (!(CommandsListener?.StartWithoutDebug() == true))
                defaultCommands.StartWithoutDebug();
        }

        void StopDebugMenuItem_Click()
        {
            if (!(CommandsListener?.Stop() == true))
                defaultCommands.Stop();
        }

        void DebugBreakMenuItem_Click()
        {
            if (!(CommandsListener?.Break() == true))
                defaultCommands.Break();
        }

        void StepIntoMenuItem_Click()
        {
            // A step with no started session begins one, so the pre-startup hooks run first.
            // Unlike Start, there is no Startup guard here.
            if(Debugger?.IsStarted != true)
                InvokePreStartup();

            if (!(CommandsListener?.StepInto() == true))
                defaultCommands.StepInto();
        }

        void StepOverMenuItem_Click()
        {
            if (Debugger?.IsStarted != true)
                InvokePreStartup();

            if (!(CommandsListener?.StepOver() == true))
                defaultCommands.StepOver();
        }

        void StepOutMenuItem_Click()
        {
            if (!(CommandsListener?.StepOut() == true))
                defaultCommands.StepOut();
        }

        void EvaluateExpressionMenuItem_Click()
        {
            if (!(CommandsListener?.EvaluateExpression() == true))
                defaultCommands.EvaluateExpression();
        }

        void RunToCursorMenuItem_Click()
        {
            if (!(CommandsListener?.RunToCursor() == true))
                defaultCommands.RunToCursor();
        }

        /// <summary>
        /// Localize calls this to reapply the item captions from StringConsts. The start item
        /// always gets the Start caption here, even during a session, until the next
        /// UpdateDebugButtons sets Continue. The menu's own "Debug" title is not reset.
        /// </summary>
        void LoadFromResource()
        {
            CompileMenuItem.Text = StringConsts.DebuggerCompile;
            StartDebugMenuItem.Text = StringConsts.DebuggerStart;
            StartWithoutDebugMenuItem.Text = StringConsts.StartWithoutDebugging;
            StopDebugMenuItem.Text = StringConsts.DebuggerStop;
            StepIntoMenuItem.Text = StringConsts.DebuggerStepInto;
            StepOverMenuIem.Text = StringConsts.DebuggerStepOver;
            StepOutMenuIem.Text = StringConsts.DebuggerStepOut;
            EvaluateMenuItem.Text = StringConsts.DebuggerEvaluate;
            RunToCursorMenuItem.Text = StringConsts.RunToCursor;
            DebugBreakMenuItem.Text = StringConsts.DebuggerBreak;
        }
    }
}

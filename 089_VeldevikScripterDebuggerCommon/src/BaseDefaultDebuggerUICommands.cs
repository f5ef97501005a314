using System;

namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// The default debugger commands: each runs on the debugger only when the debugger's state
    /// allows it (see <see cref="CanExecute"/>) and returns whether it did. The UI flavours add
    /// the evaluate dialog.
    /// </summary>
    public abstract class BaseDefaultDebuggerUICommands : IDebuggerUICommands
    {
        protected BaseDefaultDebuggerUICommands(IScriptDebuggerBase debugger)
        {
            Debugger = debugger;
        }

        /// <summary>
        /// Gets the debugger the commands run on; null disables every command.
        /// </summary>
        public IScriptDebuggerBase Debugger { get; }

        /// <summary>
        /// Tells whether a command may run in the debugger's current state: Compile, Start,
        /// Start Without Debugging and Run To Cursor with no session; Stop during a session or
        /// its startup; Break while running; Continue (Start while paused), Step Out and Evaluate
        /// while paused; Step Into and Step Over while paused, or with no session when the
        /// debugger can break on start.
        /// </summary>
        public virtual bool CanExecute(AllowedDebuggerCommands command)
        {
            if (Debugger == null)
                return false;

            var state = Debugger.State;
            switch (command)
            {
                case AllowedDebuggerCommands.Compile:
                case AllowedDebuggerCommands.StartWithoutDebug:
                    return state == DebuggerState.None;
                case AllowedDebuggerCommands.Start:
                case AllowedDebuggerCommands.RunToCursor:
                    return state == DebuggerState.None || state == DebuggerState.Break;
                case AllowedDebuggerCommands.Stop:
                    return state == DebuggerState.Startup || state == DebuggerState.Running || state == DebuggerState.Break;
                case AllowedDebuggerCommands.Break:
                    return state == DebuggerState.Running;
                case AllowedDebuggerCommands.StepInto:
                case AllowedDebuggerCommands.StepOver:
                    return state == DebuggerState.Break
                        || (state == DebuggerState.None && (Debugger.Capabilities & DebuggerCapabilities.BreakOnStart) != 0);
                case AllowedDebuggerCommands.StepOut:
                case AllowedDebuggerCommands.EvaluateExpression:
                    return state == DebuggerState.Break;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Nothing to prepare by default.
        /// </summary>
        public virtual bool PreStartup()
        {
            return false;
        }

        /// <summary>
        /// Compiles the script unless it is compiled; true when it is compiled afterwards.
        /// </summary>
        public virtual bool Compile()
        {
            if (!CanExecute(AllowedDebuggerCommands.Compile) || Debugger.ScriptRun == null)
                return false;

            return Debugger.ScriptRun.Compiled || Debugger.ScriptRun.Compile();
        }

        /// <summary>
        /// Starts debugging, or continues a paused session.
        /// </summary>
        public virtual bool Start()
        {
            if (!CanExecute(AllowedDebuggerCommands.Start))
                return false;

            if (Debugger.State == DebuggerState.Break)
                Debugger.Continue();
            else
                Debugger.StartDebugging();
            return true;
        }

        /// <summary>
        /// Runs the script without debugging; the debugger reports its output and errors.
        /// </summary>
        public virtual bool StartWithoutDebug()
        {
            if (!CanExecute(AllowedDebuggerCommands.StartWithoutDebug))
                return false;

            Debugger.RunScriptAsync();
            return true;
        }

        public virtual bool Stop()
        {
            if (!CanExecute(AllowedDebuggerCommands.Stop))
                return false;

            // Not awaited: the state change reports when the session has ended.
            Debugger.StopDebuggingAsync();
            return true;
        }

        public virtual bool Break()
        {
            if (!CanExecute(AllowedDebuggerCommands.Break))
                return false;

            Debugger.Break();
            return true;
        }

        public virtual bool Continue()
        {
            if (Debugger == null || Debugger.State != DebuggerState.Break)
                return false;

            Debugger.Continue();
            return true;
        }

        /// <summary>
        /// Steps into; with no session, starts one that breaks on its first line.
        /// </summary>
        public virtual bool StepInto()
        {
            if (!CanExecute(AllowedDebuggerCommands.StepInto))
                return false;

            if (Debugger.State == DebuggerState.None)
                StartBreakingOnStart();
            else
                Debugger.StepInto();
            return true;
        }

        /// <summary>
        /// Steps over; with no session, starts one that breaks on its first line.
        /// </summary>
        public virtual bool StepOver()
        {
            if (!CanExecute(AllowedDebuggerCommands.StepOver))
                return false;

            if (Debugger.State == DebuggerState.None)
                StartBreakingOnStart();
            else
                Debugger.StepOver();
            return true;
        }

        public virtual bool StepOut()
        {
            if (!CanExecute(AllowedDebuggerCommands.StepOut))
                return false;

            Debugger.StepOut();
            return true;
        }

        /// <summary>
        /// The cursor belongs to the editor: the integration's command listener handles it.
        /// </summary>
        public virtual bool RunToCursor()
        {
            return false;
        }

        public abstract bool EvaluateExpression();

        public abstract bool EvaluateCurrentException();

        private void StartBreakingOnStart()
        {
            var options = Debugger.Options ?? StartDebuggingOptions.Default;
            options.BreakOnStart = true;
            Debugger.StartDebugging(options);
        }
    }
}

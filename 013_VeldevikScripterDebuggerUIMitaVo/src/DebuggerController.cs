using System;
using System.Diagnostics;
using Veldevik.Common;
using Veldevik.Drawing;
using Veldevik.Scripter.Common;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Controls the script debugger.
    /// </summary>
    public class DebuggerController : DisposableObject, IProcessRunnerNotification
    {
        private AllowedDebuggerCommands allowedDebuggerCommands = DebuggerConsts.DefaultAllowedDebuggerCommands;
        private IScriptDebuggerBase? debugger;
        private DefaultDebuggerUICommands defaultCommands;
        private int errorCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebuggerController"/> class.
        /// </summary>
        public DebuggerController()
        {
            // Placeholder commands with no debugger, so DefaultCommands, InvokePreStartup and the
            // command methods never see null before Debugger is set; the Debugger setter replaces
            // it.
            this.defaultCommands = new(null);

            // Registers this controller for process start, exit, dispose and log notifications;
            // DisposeManaged calls Unbind, so a controller that is never disposed keeps receiving
            // them.
            ProcessRunnerWithNotification.Bind(this);
        }

        /// <summary>
        /// Occurs when debugger is about to start.
        /// </summary>
        public event EventHandler? DebuggerPreStartup;

        /// <summary>
        /// Occurs when debugger buttons enabled state need to be updated.
        /// </summary>
        public event EventHandler? UpdateDebugButtonsEnabled;

        /// <summary>
        /// Occurs when debugger buttons visible state need to be updated.
        /// </summary>
        public event EventHandler? UpdateDebugButtonsVisible;

        /// <summary>
        /// Occurs when <see cref="AllowedDebuggerCommands"/> property is changed.
        /// </summary>
        public event EventHandler? AllowedDebuggerCommandsChanged;

        /// <summary>
        /// Occurs after a command to debugger is going to be performed.
        /// </summary>
        public event EventHandler<DebuggerControllerCommandEventArgs>? AfterCommand;

        /// <summary>
        /// Occurs before a command to debugger is going to be performed.
        /// </summary>
        public event EventHandler<DebuggerControllerCommandEventArgs>? BeforeCommand;

        /// <summary>
        /// Occurs when the <see cref="Debugger" /> has been changed its state.
        /// </summary>
        public event EventHandler<DebuggerStateChangedEventArgs>? DebuggerStateChanged;

        /// <summary>
        /// Occurs when debugger has produced the log.
        /// </summary>
        public event EventHandler<LogMessageEventArgs>? RunningProcessLog;

        /// <summary>
        /// Occurs when value is added to a watch.
        /// Event can only be fired when run under debug mode.
        /// This event can be useful to store object in preferences when it is added to the watch.
        /// </summary>
        public event EventHandler<WatchAddedEventArgs>? WatchAdded;

        /// <summary>
        /// Gets a value indicating whether script is running without debug or debug has been finished.
        /// </summary>
        public virtual bool RunningWithoutDebug
        {
            get
            {
                // return true if external runner is active
                return ProcessRunnerWithNotification.RunningProcess is not null;
            }
        }

        /// <summary>
        /// Gets or sets debugging methods allowed.
        /// </summary>
        public virtual AllowedDebuggerCommands AllowedDebuggerCommands
        {
            get
            {
                return allowedDebuggerCommands;
            }

            set
            {
                // Assigning the same flags raises no events, so button visibility is refreshed
                // only on a real change.
                if (allowedDebuggerCommands != value)
                {
                    allowedDebuggerCommands = value;
                    OnAllowedDebuggerCommandsChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the instance of <see cref="IDebuggerUICommands"/>, which performs
        /// action to the <see cref="Debugger"/>	.
        /// </summary>
        public IDebuggerUICommands? CommandsListener
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets script debugger.
        /// </summary>
        public virtual IScriptDebuggerBase? Debugger
        {
            get
            {
                return this.debugger;
            }

            set
            {
                // Reassigning the same debugger does nothing, so the event handlers are never
                // attached twice to one instance.
                if (debugger != value)
                {
                    // Handlers come off the old instance before the field changes, otherwise a
                    // replaced debugger would keep updating this controller's buttons and error
                    // count.
                    if (debugger is not null)
                    {
                        this.debugger.StateChanged -= OnDebuggerStateChanged;
                        this.debugger.DebuggerErrorOccured -= OnDebuggerErrorOccured;
                    }

                    this.debugger = value;

                    if (debugger is not null)
                    {
                        this.debugger.StateChanged += OnDebuggerStateChanged;
                        this.debugger.DebuggerErrorOccured += OnDebuggerErrorOccured;
                    }

                    // A new DefaultDebuggerUICommands is created for every debugger, including
                    // null, so DefaultCommands always targets the current one; the old instance
                    // and its WatchAdded handler are just dropped.
                    defaultCommands = new DefaultDebuggerUICommands(debugger);
                    // Re-raises the watch event with this controller as sender, so subscribers do
                    // not need to rebind when the debugger changes.
                    defaultCommands.WatchAdded += (s, e) => WatchAdded?.Invoke(this, e);
                    // Visibility is refreshed before the enabled state, and both run on the UI
                    // thread through BaseObject.Invoke.
                    OnUpdateDebugButtonsVisible();
                    OnUpdateDebugButtonsEnabled();
                }
            }
        }

        /// <summary>
        /// Gets <see cref="IDebuggerUICommands"/> instance which performs action to the
        /// <see cref="Debugger"/>	by default.
        /// </summary>
        public IDebuggerUICommands DefaultCommands
        {
            get
            {
                return defaultCommands;
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugger state is allowed to stop.
        /// </summary>
        public virtual bool CanStop
        {
            get
            {
                // Stop must stay available while a process runs without debugging, even when the
                // debugger itself is Off.
                if (RunningWithoutDebug)
                    return true;

                var state = SafeState;

                switch (state)
                {
                    // Off has nothing to stop and Stopping is already under way; every other
                    // state, including Startup, allows Stop.
                    case DebuggerState.None:
                    case DebuggerState.Stopping:
                        return false;

                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugger state is allowed to break debug on.
        /// </summary>
        public virtual bool CanBreak
        {
            get
            {
                if (RunningWithoutDebug)
                    return false;

                return SafeState == DebuggerState.Running;
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugger supports the break on start.
        /// </summary>
        public virtual bool BreakOnStartSupported
        {
            get
            {
                // The capability flag is read only after the null check, so no debugger means no
                // break-on-start support.
                return debugger is not null &&
                    debugger.Capabilities.HasFlag(DebuggerCapabilities.BreakOnStart);
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugger state is allowed to step into.
        /// </summary>
        public virtual bool CanStepInto
        {
            get
            {
                // Step Into follows exactly the same rule as Step Over; give it its own override
                // if that ever needs to change.
                return CanStepOver;
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugger state is allowed to step over.
        /// </summary>
        public virtual bool CanStepOver
        {
            get
            {
                if(RunningWithoutDebug)
                    return false;

                var state = SafeState;

                // From Off, stepping is allowed only when the debugger can break on start, so the
                // first step starts the script and stops at its first line.
                return debugger is not null && (state is DebuggerState.Break ||
                    (state == DebuggerState.None && BreakOnStartSupported));
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugger state is allowed to step out.
        /// </summary>
        public virtual bool CanStepOut
        {
            get
            {
                if (RunningWithoutDebug)
                    return false;

                return SafeState == DebuggerState.Break;
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugger state is allowed evaluate expressions.
        /// </summary>
        public virtual bool CanEvaluate
        {
            get
            {
                if (RunningWithoutDebug)
                    return false;

                return SafeState == DebuggerState.Break;
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugger state is allowed to run to the cursor.
        /// </summary>
        public virtual bool CanRunToCursor
        {
            get
            {
                if (RunningWithoutDebug)
                    return false;

                var state = SafeState;

                // Run to cursor is also allowed from Off, where it starts the script; unlike
                // stepping, it needs no break-on-start support and does not check for an assigned
                // debugger.
                return state is DebuggerState.Break or DebuggerState.None;
            }
        }

        /// <summary>
        /// Gets safe <see cref="DebuggerState"/>. If debugger instance is not assigned yet,
        /// it returns <see cref="DebuggerState.None"/> state.
        /// </summary>
        public virtual DebuggerState SafeState
        {
            get
            {
                // Callers can compare states without null checks; a missing debugger behaves like
                // Off.
                if (debugger is null)
                    return DebuggerState.None;

                return debugger.State;
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugger state is allowed to compile.
        /// </summary>
        public virtual bool CanCompile
        {
            get
            {
                if (RunningWithoutDebug)
                    return false;

                // Compiling is offered only while the debugger is Off, so a running or paused
                // session cannot trigger a recompile.
                return AssignedAndHasState(DebuggerState.None);
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugger state is allowed to start debug.
        /// </summary>
        public virtual bool CanStartDebug
        {
            get
            {
                if (RunningWithoutDebug)
                    return false;

                // Break is included so the same button resumes a paused session; StartDebug then
                // calls Continue instead of Start.
                return AssignedAndHasState(DebuggerState.None, DebuggerState.Break);
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugger state is allowed to start without debug.
        /// </summary>
        public virtual bool CanStartWithoutDebug
        {
            get
            {
                if (RunningWithoutDebug)
                    return false;

                return AssignedAndHasState(DebuggerState.None);
            }
        }

        /// <summary>
        /// Gets menu caption of "start debug" command.
        /// </summary>
        public virtual string StartDebugMenuText
        {
            get
            {
                // Matches CanStartDebug: Off reads as Start, any other state as Continue.
                return SafeState == DebuggerState.None ? StringConsts.DebuggerStart : StringConsts.DebuggerContinue;
            }
        }

        /// <summary>
        /// Starts debug mode. If script is not compiled, it will compile script also.
        /// Method concentrates all behavior of Start button in the Debug menu.
        /// If <see cref="CommandsListener"/> is not assigned, the commands are
        /// performed to <see cref="Debugger"/> object internally.
        /// </summary>
        public virtual bool StartDebug()
        {
            if (!CanStartDebug)
                return false;

            return DoInsideNotification(DebuggerControllerCommandKind.Start, () =>
            {
                // A started session is continued instead of restarted, and pre-startup is skipped
                // because it already ran.
                if (Debugger?.IsStarted == true)
                {
                    if (CommandsListener is not null)
                        return CommandsListener.Continue();
                    else
                        return defaultCommands.Continue();
                }
                else
                {
                    // A start that is still in progress is not requested again, so a second click
                    // while starting does nothing and returns false.
                    if (Debugger?.State == DebuggerState.Startup)
                        return false;

                    // Pre-startup hooks run before Start, so subscribers can prepare the script
                    // before the debugger takes it.
                    InvokePreStartup();

                    if (CommandsListener is not null)
                        return CommandsListener.Start();
                    else
                        return defaultCommands.Start();
                }
            });
        }

        /// <summary>
        /// Compiles script.
        /// </summary>
        public virtual bool Compile()
        {
            if (!CanCompile)
                return false;

            return DoInsideNotification(DebuggerControllerCommandKind.Compile, () =>
            {
                if (CommandsListener is not null)
                    return CommandsListener.Compile();
                else
                    return CompileIfRequired(true);
            });
        }

        /// <summary>
        /// Represents the method that handles the <see cref="Control.Click"/> event for
        /// <see cref="DebuggerControlToolbar.ButtonIdCompile"/> button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        public void HandleCompileClick(object? sender, EventArgs e) => Compile();

        /// <summary>
        /// Represents the method that handles the <see cref="Control.Click"/> event for
        /// <see cref="DebuggerControlToolbar.ButtonIdStartDebug"/> button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        public void HandleStartDebugClick(object? sender, EventArgs e) => StartDebug();

        /// <summary>
        /// Compiles script if <see cref="DebuggerController.CanCompile" /> is true and script is not already
        /// compiled. Method concentrates all behavior of Start menu item of the Debug menu.
        /// </summary>
        /// <param name="logs">if set to <c>true</c>, compilation progress is written to the log.</param>
        /// <returns><c>true</c> if had been performed action; otherwise <c>false</c>.</returns>
        public virtual bool CompileIfRequired(bool logs)
        {
            // Checked again because this method is public and is also called from
            // StartWithoutDebug, not only from Compile.
            if (!CanCompile)
                return false;

            if (Debugger is null)
                return false;

            // Pre-startup runs even when the script is already compiled, so hooks fire on every
            // compile request.
            InvokePreStartup();

            if (!Debugger.ScriptRun.Compiled)
            {
                App.LogIf("Compile started...", logs);
                // Error count starts over for each real compile; OnDebuggerErrorOccured
                // increments it.
                errorCount = 0;

                if (!Debugger.ScriptRun.Compile())
                {
                    App.LogWarning("Compile finished with errors.");
                    // The failure warning is logged even when logs is false; only progress
                    // messages depend on that flag.
                    return false;
                }

                App.LogIf("Compile finished.", logs);
                return true;
            }
            else
            {
                // An already compiled script counts as success, so callers can go on to run it.
                return true;
            }
        }

        /// <summary>
        /// Starts script execution without debug. Script is compiled if neccessary.
        /// Method concentrates all behavior of Start Without Debugging button in the Debug menu.
        /// If <see cref="CommandsListener"/> is not assigned, the commands are
        /// performed to <see cref="Debugger"/> object internally.
        /// </summary>
        /// <returns><c>true</c> if had been performed action; otherwise <c>false</c>.</returns>
        public virtual bool StartWithoutDebug()
        {
            if (!CanStartWithoutDebug)
                return false;

            if (Debugger is null)
                return false;

            // Checked before the notification wrapper, so no Before/After events are raised for a
            // start that is refused.
            if (Debugger.State == DebuggerState.Startup)
                return false;

            return DoInsideNotification(DebuggerControllerCommandKind.StartWithoutDebug, () =>
            {
                // Pre-startup runs here and again inside CompileIfRequired, so handlers must cope
                // with being called twice for one start.
                InvokePreStartup();

                // A failed compile stops the run, so a script with errors never starts.
                if (!CompileIfRequired(true))
                    return false;

                if (CommandsListener is not null)
                    return CommandsListener.StartWithoutDebug();
                else
                    return defaultCommands.StartWithoutDebug();
            });
        }


        /// <summary>
        /// Represents the method that handles the <see cref="Control.Click"/> event for
        /// <see cref="DebuggerControlToolbar.ButtonIdStartNoDebug"/> button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        public void HandleStartWithoutDebugClick(object? sender, EventArgs e) => StartWithoutDebug();

        /// <summary>
        /// Stops debugger if debugger instance is assigned and <see cref="Debugger"/>.<see
        /// cref="IScriptDebuggerBase.IsStarted" /> property is true.
        /// </summary>
        public virtual void StopDebugAsync()
        {
            // The external process is killed on the calling thread; only the debugger stop goes
            // through BaseObject.Invoke.
            ProcessRunnerWithNotification.KillRunningProcess();

            if (this.debugger is not null && this.debugger.IsStarted)
            {
                BaseObject.Invoke(() =>
                {
                    // IsStarted is checked again inside the invoked action because the session may
                    // end between scheduling and running it.
                    if(debugger.IsStarted)
                        debugger.StopDebuggingAsync();
                });
            }
        }

        /// <summary>
        /// Stops debug if possible. Method concentrates all behavior of Stop button in the Debug menu.
        /// If <see cref="CommandsListener"/> is not assigned, the commands are
        /// performed to <see cref="Debugger"/> object internally.
        /// </summary>
        /// <returns><c>true</c> if had been performed action; otherwise <c>false</c>.</returns>
        public virtual bool StopDebug()
        {
            if (!CanStop)
                return false;

            return DoInsideNotification(DebuggerControllerCommandKind.Stop, () =>
            {
                // A listener handles Stop completely, including killing a process run without
                // debugging; this controller does not kill it in that case.
                if (CommandsListener is not null)
                {
                    return CommandsListener.Stop();
                }            
                else
                {
                    // A process run without debugging is killed directly, because the debugger did
                    // not start it and cannot stop it.
                    if (RunningWithoutDebug)
                    {
                        ProcessRunnerWithNotification.KillRunningProcess();
                        return true;
                    }
                    else
                        return defaultCommands.Stop();
                }
            });
        }

        /// <summary>
        /// Represents the method that handles the <see cref="Control.Click"/> event for
        /// <see cref="DebuggerControlToolbar.ButtonIdStopDebugging"/> button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        public void HandleStopDebugClick(object? sender, EventArgs e) => StopDebug();

        /// <summary>
        /// Breaks debug if possible. Method concentrates all behavior of Debug Break menu item of the Debug menu.
        /// If <see cref="CommandsListener"/> is not assigned, the commands are
        /// performed to <see cref="Debugger"/> object internally.
        /// </summary>
        /// <returns><c>true</c> if had been performed action; otherwise <c>false</c>.</returns>
        public bool DebugBreak()
        {
            if (!CanBreak)
                return false;

            return DoInsideNotification(DebuggerControllerCommandKind.Break, () =>
            {
                if (CommandsListener is not null)
                    return CommandsListener.Break();
                else
                    return defaultCommands.Break();
            });
        }

        /// <summary>
        /// Represents the method that handles the <see cref="Control.Click"/> event for
        /// <see cref="DebuggerControlToolbar.ButtonIdBreakAll"/> button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        public void HandleDebugBreakClick(object? sender, EventArgs e) => DebugBreak();

        /// <summary>
        /// Executes instruction and breaks immediately after evaluated instruction. Method concentrates
        /// all behavior of Step Into button in the Debug menu. If <see cref="CommandsListener"/> is not assigned,
        /// the commands are performed to <see cref="Debugger"/> object internally.
        /// </summary>
        /// <returns><c>true</c> if had been performed action; otherwise <c>false</c>.</returns>
        public virtual bool StepInto()
        {
            if (!CanStepInto)
                return false;

            if (Debugger is null)
                return false;

            return DoInsideNotification(DebuggerControllerCommandKind.StepInto, () =>
            {
                // When stepping from Off, the step also starts the script, so pre-startup hooks
                // must run first.
                if (!Debugger.IsStarted)
                    InvokePreStartup();

                if (CommandsListener is not null)
                    return CommandsListener.StepInto();
                else
                    return defaultCommands.StepInto();
            });
        }

        /// <summary>
        /// Represents the method that handles the <see cref="Control.Click"/> event for
        /// <see cref="DebuggerControlToolbar.ButtonIdStepInto"/> button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        public void HandleStepIntoClick(object? sender, EventArgs e) => StepInto();

        /// <summary>
        /// Executes instruction. If evaluated instruction is a method, breaks on method leave.
        /// Method concentrates all behavior of Step Over button in the Debug menu.
        /// If <see cref="CommandsListener"/> is not assigned, the commands are
        /// performed to <see cref="Debugger"/> object internally.
        /// </summary>
        /// <returns><c>true</c> if had been performed action; otherwise <c>false</c>.</returns>
        public virtual bool StepOver()
        {
            if (!CanStepOver)
                return false;

            if (Debugger is null)
                return false;

            return DoInsideNotification(DebuggerControllerCommandKind.StepOver, () =>
            {
                // Same as StepInto: a step from Off starts the session, so pre-startup runs first.
                if (!Debugger.IsStarted)
                    InvokePreStartup();

                if (CommandsListener is not null)
                    return CommandsListener.StepOver();
                else
                    return defaultCommands.StepOver();
            });
        }

        /// <summary>
        /// Represents the method that handles the <see cref="Control.Click"/> event for
        /// <see cref="DebuggerControlToolbar.ButtonIdStepOver"/> button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        public void HandleStepOverClick(object? sender, EventArgs e) => StepOver();

        /// <summary>
        /// Executes instructions to the leave of current method. Method concentrates all behavior
        /// of Step Out button in the Debug menu. If <see cref="CommandsListener"/> is not assigned,
        /// the commands are performed to <see cref="Debugger"/> object internally.
        /// </summary>
        /// <returns><c>true</c> if had been performed action; otherwise <c>false</c>.</returns>
        public virtual bool StepOut()
        {
            if (!CanStepOut)
                return false;

            return DoInsideNotification(DebuggerControllerCommandKind.StepOut, () =>
            {
                if (CommandsListener is not null)
                    return CommandsListener.StepOut();
                else
                    return defaultCommands.StepOut();
            });
        }

        /// <summary>
        /// Represents the method that handles the <see cref="Control.Click"/> event for
        /// <see cref="DebuggerControlToolbar.ButtonIdStepOut"/> button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        public void HandleStepOutClick(object? sender, EventArgs e) => StepOut();

        /// <summary>
        /// Evaluates expression. If <see cref="CommandsListener"/> is not assigned,
        /// the command is performed to <see cref="Debugger"/> object internally.
        /// </summary>
        /// <returns><c>true</c> if had been performed action; otherwise <c>false</c>.</returns>
        public virtual bool EvalExpression()
        {
            if (!CanEvaluate)
                return false;

            return DoInsideNotification(DebuggerControllerCommandKind.EvalExpression, () =>
            {
                if (CommandsListener is not null)
                    return CommandsListener.EvaluateExpression();
                else
                    return defaultCommands.EvaluateExpression();
            });
        }

        /// <summary>
        /// Determines whether <see cref="Debugger"/> is not null and its state is one of the passed states.
        /// </summary>
        /// <param name="states">States to check.</param>
        /// <returns>
        /// <c>true</c> if <see cref="Debugger"/> is assigned and has one of the passed states; otherwise <c>false</c>.
        /// </returns>
        public bool AssignedAndHasState(params DebuggerState[] states)
        {
            // No debugger always returns false, whatever states are passed; an empty states array
            // also returns false.
            if (debugger is null)
                return false;
            var currentState = debugger.State;

            foreach (var state in states)
            {
                if (currentState == state)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Represents the method that handles the <see cref="Control.Click"/> event for
        /// <see cref="DebuggerControlToolbar.ButtonIdEvaluate"/> button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        public void HandleEvalExpressionClick(object? sender, EventArgs e) => EvalExpression();

        /// <summary>
        /// Runs script to the cursor position. If <see cref="CommandsListener"/> is not assigned,
        /// the command is performed to <see cref="Debugger"/> object internally.
        /// </summary>
        /// <returns><c>true</c> if had been performed action; otherwise <c>false</c>.</returns>
        public virtual bool RunToCursor()
        {
            if (!CanRunToCursor)
                return false;

            // Unlike the other commands, this one is not wrapped in DoInsideNotification, so
            // BeforeCommand and AfterCommand are not raised for it.
            if (CommandsListener is not null)
                return CommandsListener.RunToCursor();
            else
                return defaultCommands.RunToCursor();
        }

        /// <summary>
        /// Represents the method that handles the <see cref="Control.Click"/> event for
        /// <see cref="DebuggerControlToolbar.ButtonIdRunToCursor"/> button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        public void HandleRunToCursorClick(object? sender, EventArgs e) => RunToCursor();

        /// <summary>
        /// Invokes the <see cref="DebuggerPreStartup" />. If <see cref="CommandsListener"/> or
        /// <see cref="DefaultCommands"/> is not null, it calls <see
        /// cref="IDebuggerUICommands.PreStartup" /> method to inform about this event.
        /// </summary>
        public virtual void InvokePreStartup()
        {
            // The event is raised before the commands are told, so subscribers act first.
            DebuggerPreStartup?.Invoke(this, EventArgs.Empty);

            // Default commands run when there is no listener or when the listener's PreStartup
            // returns false, so returning true replaces the default.
            if (CommandsListener is null || !CommandsListener.PreStartup())
                defaultCommands.PreStartup();
        }

        void IProcessRunnerNotification.OnRunningProcessStarted(Process process)
        {
            OnUpdateDebugButtonsEnabled();
        }

        void IProcessRunnerNotification.OnRunningProcessDisposed(Process process)
        {
            OnUpdateDebugButtonsEnabled();
        }

        void IProcessRunnerNotification.OnRunningProcessExited(Process process)
        {
            OnUpdateDebugButtonsEnabled();
        }

        void IProcessRunnerNotification.OnRunningProcessLog(Process process, string? data, LogItemKind kind)
        {
            // Process output can come after disposal; it is dropped instead of being raised on a
            // disposed controller.
            if (DisposingOrDisposed)
                return;
            
            if (RunningProcessLog is null)
                return;

            LogMessageEventArgs e = new(data)
            {
                Kind = kind,
            };

            // Raised on the thread that reports the process output; subscribers that touch the UI
            // must marshal the call themselves.
            RunningProcessLog(this, e);
        }

        /// <inheritdoc/>
        protected override void DisposeManaged()
        {
            // Unbinds before base disposal so process notifications stop reaching this instance.
            ProcessRunnerWithNotification.Unbind(this);
            base.DisposeManaged();
        }

        /// <summary>
        /// Called when debugger error occurred.
        /// </summary>
        protected virtual void OnDebuggerErrorOccured(object? sender, DebuggerErrorOccuredEventArgs e)
        {
            errorCount++;
        }

        /// <summary>
        /// Called when the <see cref="Debugger" /> has been changed its state.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="DebuggerStateChangedEventArgs" /> that contains event data.</param>
        protected virtual void OnDebuggerStateChanged(object? sender, DebuggerStateChangedEventArgs e)
        {
            // The buttons are refreshed before subscribers hear of the change, and only the button
            // update is sent to the UI thread.
            OnUpdateDebugButtonsEnabled();
            DebuggerStateChanged?.Invoke(this, e);
        }

        private void OnUpdateDebugButtonsEnabled()
        {
            BaseObject.Invoke(() =>
            {
                // Checked when the invoked action runs, not when it is scheduled, because the
                // controller may be disposed in between.
                if (DisposingOrDisposed)
                    return;

                UpdateDebugButtonsEnabled?.Invoke(this, EventArgs.Empty);
            });
        }

        private void OnUpdateDebugButtonsVisible()
        {
            BaseObject.Invoke(() =>
            {
                if (DisposingOrDisposed)
                    return;

                UpdateDebugButtonsVisible?.Invoke(this, EventArgs.Empty);
            });
        }

        private void OnAllowedDebuggerCommandsChanged()
        {
            // Visibility depends on the allowed commands, so it is refreshed before the change is
            // announced.
            OnUpdateDebugButtonsVisible();

            BaseObject.Invoke(() =>
            {
                if (DisposingOrDisposed)
                    return;

                AllowedDebuggerCommandsChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        private bool DoInsideNotification(
            DebuggerControllerCommandKind kind,
            Func<bool> action)
        {
            DebuggerControllerCommandEventArgs e = new(kind);

            // BeforeCommand is raised outside the try block, so if it throws, neither the action
            // nor AfterCommand runs.
            BeforeCommand?.Invoke(this, e);

            try
            {
                return action();
            }
            finally
            {
                // Runs even when the action throws, so each Before has a matching After; the
                // exception still reaches the caller.
                AfterCommand?.Invoke(this, e);
            }
        }
    }
}

using System;
using System.ComponentModel;
using System.Linq;

using Veldevik.Common;
using Veldevik.Drawing;
using Veldevik.Maui;
using MitaVo;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>A <see cref="T:MitaVo.Toolbar"/> with some default buttons, usually used by debug applications.</summary>
    public class DebuggerControlToolBarView : SimpleToolBarView
    {
        private IScriptDebuggerBase? debugger;
        private IDebuggerUICommands? defaultCommands;
        private AllowedDebuggerCommands allowedDebuggerCommands
            = DebuggerConsts.DefaultAllowedToolbarCommands;

        /// <summary>A <see cref="T:MitaVo.Toolbar"/> with some default buttons, usually used by debug applications.</summary>
        public DebuggerControlToolBarView()
            : base()
        {
            // Buttons are added in this order, so the toolbar shows them in this order.
            ButtonIdStartDebug = AddButtonStartDebug();
            ButtonIdStartNoDebug = AddButtonStartNoDebug();
            ButtonIdCompile = AddButtonCompile();
            ButtonIdBreakAll = AddButtonBreakAll();
            ButtonIdStopDebuging = AddButtonStopDebugging();
            ButtonIdStepInto = AddButtonStepInto();
            ButtonIdStepOver = AddButtonStepOver();
            ButtonIdStepOut = AddButtonStepOut();
            ButtonIdEvaluate = AddButtonEvaluate();
            ButtonIdRunToCursor = AddButtonRunToCursor();
            // A command object exists before any debugger is set, which lets the click handlers
            // use defaultCommands without a null check.
            defaultCommands = new DefaultDebuggerUICommands(null);
            // Buttons must be created before these calls, since both dereference every button
            // property.
            UpdateDebugButtons();
            UpdateDebugButtonsVisibility();
        }

        /// <summary>
        /// Occurs before the debugger is started.
        /// This happens when user presses "Start" or one of the "Step" commands
        /// when debugger is in idle mode.
        /// </summary>
        public event EventHandler? DebuggerPreStartup;

        /// <summary>
        /// Gets id of the <see cref="IToolBarItem"/> used for Start Debug.
        /// </summary>
        public IToolBarItem? ButtonIdStartDebug { get; private set; }

        /// <summary>
        /// Gets id of the <see cref="IToolBarItem"/> used for Start No Debug.
        /// </summary>
        public IToolBarItem? ButtonIdStartNoDebug { get; private set; }

        /// <summary>
        /// Gets id of the <see cref="IToolBarItem"/> used for Compile.
        /// </summary>
        public IToolBarItem? ButtonIdCompile { get; private set; }

        /// <summary>
        /// Gets id of the <see cref="IToolBarItem"/> used for Break All.
        /// </summary>
        public IToolBarItem? ButtonIdBreakAll { get; private set; }

        /// <summary>
        /// Gets id of the <see cref="IToolBarItem"/> used for Stop Debugging.
        /// </summary>
        public IToolBarItem? ButtonIdStopDebuging { get; private set; }

        /// <summary>
        /// Gets id of the <see cref="IToolBarItem"/> used for Step Into.
        /// </summary>
        public IToolBarItem? ButtonIdStepInto { get; private set; }

        /// <summary>
        /// Gets id of the <see cref="IToolBarItem"/> used for Step Over/
        /// </summary>
        public IToolBarItem? ButtonIdStepOver { get; private set; }

        /// <summary>
        /// Gets id of the <see cref="IToolBarItem"/> used for Step Out.
        /// </summary>
        public IToolBarItem? ButtonIdStepOut { get; private set; }

        /// <summary>
        /// Gets id of the <see cref="IToolBarItem"/> used for Evaluatte Expression.
        /// </summary>
        public IToolBarItem? ButtonIdEvaluate { get; private set; }

        /// <summary>
        /// Gets id of the <see cref="IToolBarItem"/> used for RunToCursor.
        /// </summary>
        public IToolBarItem? ButtonIdRunToCursor { get; set; }

        /// <summary>
        /// Gets or sets buttons which are allowed to be shown.
        /// </summary>
        /// <value>The buttons which are allowed to be shown to the user
        /// when working with debugger.</value>
        /// <remarks>
        /// Some buttons are hidden due to this property. Other buttons
        /// indicate their state depending on the current state of the
        /// debugging process, according to the API functions provided
        /// by <see cref="Debugger"/> control.
        /// </remarks>
        public AllowedDebuggerCommands AllowedDebuggerCommands
        {
            get
            {
                return allowedDebuggerCommands;
            }

            set
            {
                if (allowedDebuggerCommands != value)
                {
                    allowedDebuggerCommands = value;
                    OnAllowedDebuggerCommandsChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets value of the <see cref="IScriptDebuggerBase"/>.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase? Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                if (debugger != value)
                {
                    // The old debugger is unsubscribed first so its state changes stop updating
                    // this toolbar.
                    if (debugger != null)
                    {
                        debugger.StateChanged -= Debugger_StateChanged;
                    }

                    debugger = value;
                    // Default commands are rebuilt for the new debugger, including when it is
                    // null.
                    defaultCommands = new DefaultDebuggerUICommands(debugger);
                    if (debugger != null)
                    {
                        debugger.StateChanged += Debugger_StateChanged;
                    }

                    // Enabled states are recomputed at once instead of waiting for the next
                    // StateChanged event.
                    UpdateDebugButtons();
                }
            }
        }

        /// <summary>
        /// Gets or sets object which handles debugger commands.
        /// </summary>
        /// <remarks>
        /// For custom debugger commands, should implement the <see cref="IDebuggerUICommands"/> interface.
        /// </remarks>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDebuggerUICommands? DefaultCommands => defaultCommands;

        /// <summary>
        /// Gets or sets object which handles debugger commands.
        /// </summary>
        /// <value>The debugger commands.</value>
        /// <remarks>
        /// For custom debugger commands, should implement the <see cref="IDebuggerUICommands"/> interface.
        /// </remarks>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDebuggerUICommands? CommandsListener { get; set; }

        /// <summary>
        /// Adds a button to the Debugger Control.
        /// </summary>
        /// <param name="text">Tooltip (label) for the button.</param>
        /// <param name="resName">Name of the embedded .SVG resource with image
        /// for the button.</param>
        /// <param name="action">Action to invoke when clicking the button.</param>
        /// <param name="color">Color for the SVG image.</param>
        public IToolBarItem? AddButton(
            string text,
            string resName,
            Action action,
            LightDarkColor? color = null)
        {
            var tooltip = text;

            // Stays null when resName is empty, giving a button with no image, as RunToCursor
            // gets.
            Veldevik.Drawing.MonoSvgImage? image = null;

            if (!string.IsNullOrEmpty(resName))
            {
                image = new MonoSvgImage(
                    ResPrefix + resName,
                    SvgImageDataKind.Url,
                    true);

                // With ColorImages off, the SVG keeps its own colors and no override is applied,
                // including for the disabled look.
                if (ColorImages)
                {
                    image.SetColorOverride(KnownSvgColor.Normal, color);
                    image.SetColorOverride(
                        KnownSvgColor.Disabled,
                        new LightDarkColor((79, 79, 79), (79, 79, 79)));
                }
            }

            // The label text is empty, so the button shows only its image and the text appears as
            // a tooltip.
            return base.AddButton(string.Empty, tooltip, image, action);
        }

        /// <summary>
        /// Adds Start Debug button.
        /// </summary>
        /// <returns>Added <see cref="IToolBarItem"/> for Start Debug.</returns>
        public IToolBarItem? AddButtonStartDebug()
        {
            // Pressing Start during a suspended session continues it; otherwise it starts a new
            // run.
            return AddButton(
                StringConsts.DebuggerStart,
                "debug-run.svg",
                () =>
                {
                    if (Debugger == null)
                    {
                        return;
                    }

                    if (Debugger.IsStarted)
                    {
                        // A listener returning true has handled the command, so the default
                        // handling is skipped; false falls through to it.
                        if (CommandsListener != null)
                        {
                            if (CommandsListener.Continue())
                            {
                                return;
                            }
                        }

                        defaultCommands!.Continue();
                    }
                    else
                    {
                        // Ignored while startup is already in progress, so a second press cannot
                        // start the script twice.
                        if (Debugger.State == DebuggerState.Startup)
                        {
                            return;
                        }

                        // Pre-startup runs before Start, whether the listener or the default
                        // commands go on to do the starting.
                        InvokePreStartup();

                        if (CommandsListener != null)
                        {
                            if (CommandsListener.Start())
                            {
                                return;
                            }
                        }

                        defaultCommands!.Start();
                    }
                },
                LightDarkColors.Green);
        }

        /// <summary>
        /// Adds Start No Debug button.
        /// </summary>
        /// <returns>Added <see cref="IToolBarItem"/> for Start No Debug.</returns>
        public IToolBarItem? AddButtonStartNoDebug()
        {
            return AddButton(
                StringConsts.StartWithoutDebugging,
                "debug-run-nodebug.svg",
                () =>
                {
                    if (Debugger == null)
                    {
                        return;
                    }

                    // Same guard as Start: no second start during startup.
                    if (Debugger.State == DebuggerState.Startup)
                    {
                        return;
                    }

                    InvokePreStartup();

                    if (CommandsListener != null)
                    {
                        if (CommandsListener.StartWithoutDebug())
                        {
                            return;
                        }
                    }

                    defaultCommands!.StartWithoutDebug();
                },
                LightDarkColors.Green);
        }

        /// <summary>
        /// Adds Compile button.
        /// </summary>
        /// <returns>Added <see cref="IToolBarItem"/> for Compile.</returns>
        public IToolBarItem? AddButtonCompile()
        {
            return AddButton(
                StringConsts.DebuggerCompile,
                "debug-compile.svg",
                () =>
                {
                    // Compile, Break, Stop, Evaluate and RunToCursor do not check for a null
                    // Debugger here; their enabled state and the default commands decide.
                    if (CommandsListener != null)
                    {
                        if (CommandsListener.Compile())
                        {
                            return;
                        }
                    }

                    defaultCommands!.Compile();
                },
                LightDarkColors.Green);
        }

        /// <summary>
        /// Adds Break All button.
        /// </summary>
        /// <returns>Added <see cref="IToolBarItem"/> for Break All.</returns>
        public IToolBarItem? AddButtonBreakAll()
        {
            return AddButton(
                StringConsts.DebuggerBreak,
                "debug-break-all.svg",
                () =>
                {
                    if (CommandsListener != null)
                    {
                        if (CommandsListener.Break())
                        {
                            return;
                        }
                    }

                    defaultCommands!.Break();
                },
                null);
        }

        /// <summary>
        /// Adds Stop Debugging button.
        /// </summary>
        /// <returns>Added <see cref="IToolBarItem"/> for Stop Debugging.</returns>
        public IToolBarItem? AddButtonStopDebugging()
        {
            return AddButton(
                StringConsts.DebuggerStop,
                "debug-stop.svg",
                () =>
                {
                    if (CommandsListener != null)
                    {
                        if (CommandsListener.Stop())
                        {
                            return;
                        }
                    }

                    defaultCommands!.Stop();
                },
                LightDarkColors.Red);
        }

        /// <summary>
        /// Adds Step Into button.
        /// </summary>
        /// <returns>Added <see cref="IToolBarItem"/> for Step Into.</returns>
        public IToolBarItem? AddButtonStepInto()
        {
            return AddButton(
                StringConsts.DebuggerStepInto,
                "debug-step-in.svg",
                () =>
                {
                    if (Debugger == null)
                    {
                        return;
                    }

                    // A step from idle starts the debugger, so pre-startup runs first; it is
                    // skipped when a session is already running.
                    if (!Debugger.IsStarted)
                    {
                        InvokePreStartup();
                    }

                    if (CommandsListener != null)
                    {
                        if (CommandsListener.StepInto())
                        {
                            return;
                        }
                    }

                    defaultCommands!.StepInto();
                },
                LightDarkColors.Blue);
        }

        /// <summary>
        /// Adds Step Over button.
        /// </summary>
        /// <returns>Added <see cref="IToolBarItem"/> for Step Over.</returns>
        public IToolBarItem? AddButtonStepOver()
        {
            return AddButton(
                StringConsts.DebuggerStepOver,
                "debug-step-over.svg",
                () =>
                {
                    if (Debugger == null)
                    {
                        return;
                    }

                    if (!Debugger.IsStarted)
                    {
                        InvokePreStartup();
                    }

                    if (CommandsListener != null)
                    {
                        if (CommandsListener.StepOver())
                        {
                            return;
                        }
                    }

                    defaultCommands!.StepOver();
                },
                LightDarkColors.Blue);
        }

        /// <summary>
        /// Adds Step Out button.
        /// </summary>
        /// <returns>Added <see cref="IToolBarItem"/> for Step Out.</returns>
        public IToolBarItem? AddButtonStepOut()
        {
            return AddButton(
                StringConsts.DebuggerStepOut,
                "debug-step-out.svg",
                () =>
                {
                    if (Debugger == null)
                    {
                        return;
                    }

                    if (!Debugger.IsStarted)
                    {
                        InvokePreStartup();
                    }

                    if (CommandsListener != null)
                    {
                        if (CommandsListener.StepOut())
                        {
                            return;
                        }
                    }

                    defaultCommands!.StepOut();
                },
                LightDarkColors.Blue);
        }

        /// <summary>
        /// Adds Evaluate button.
        /// </summary>
        /// <returns>Added <see cref="IToolBarItem"/> for Evaluate.</returns>
        public IToolBarItem? AddButtonEvaluate()
        {
            return AddButton(
                StringConsts.DebuggerEvaluate,
                "evaluate.svg",
                () =>
                {
                    if (CommandsListener != null)
                    {
                        if (CommandsListener.EvaluateExpression())
                        {
                            return;
                        }
                    }

                    defaultCommands!.EvaluateExpression();
                },
                LightDarkColors.Blue);
        }

        /// <summary>
        /// Adds RunToCursor button.
        /// </summary>
        /// <returns>Added <see cref="IToolBarItem"/> for RunToCursor.</returns>
        public IToolBarItem? AddButtonRunToCursor()
        {
            return AddButton(
                StringConsts.RunToCursor,
                string.Empty,
                () =>
                {
                    if (CommandsListener != null)
                    {
                        if (CommandsListener.RunToCursor())
                        {
                            return;
                        }
                    }

                    defaultCommands!.RunToCursor();
                },
                LightDarkColors.Blue);
        }

        /// <summary>
        /// Determines whether this instance should serialize
        /// <see cref="AllowedDebuggerCommands"/> property.
        /// </summary>
        public virtual bool ShouldSerializeAllowedDebuggerCommands()
        {
            // False while the flags equal the default, so the designer does not write out an
            // unchanged value.
            return allowedDebuggerCommands != DebuggerConsts.DefaultAllowedToolbarCommands;
        }

        /// <summary>
        /// Invalidates and reloads all strings from resource file.
        /// </summary>
        /// <remarks>
        /// Use this method when you need to update localized user interface
        /// because language was changed.
        /// </remarks>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <inheritdoc/>
        protected virtual void OnAllowedDebuggerCommandsChanged()
        {
            // Only visibility depends on the allowed flags; enabled state depends on the debugger
            // state.
            UpdateDebugButtonsVisibility();
        }

        private void UpdateDebugButtons()
        {
            // With no debugger the state is treated as Idle; buttons that need a debugger also
            // check for null directly.
            var debuggerState = Debugger?.State ?? DebuggerState.None;
            ButtonIdStartDebug!.IsEnabled = Debugger != null &&
                (debuggerState == DebuggerState.None
                || debuggerState == DebuggerState.Break);

            ButtonIdStartNoDebug!.IsEnabled = Debugger != null &&
                (debuggerState == DebuggerState.None
                || debuggerState == DebuggerState.Break);

            // Compiling is allowed only when idle, not during a suspended session.
            ButtonIdCompile!.IsEnabled = Debugger != null && debuggerState == DebuggerState.None;
            // Stop stays enabled in every active state, including Startup and Running, and is off
            // only when idle or stopped.
            ButtonIdStopDebuging!.IsEnabled = debuggerState is
                not DebuggerState.None and not DebuggerState.Stopping;
            ButtonIdBreakAll!.IsEnabled = debuggerState == DebuggerState.Running;

            // Step Into and Step Over both depend on the StepInto capability to start from idle;
            // from Suspended they are always enabled.
            var supportsStepInto = Debugger is not null
                && Debugger.Capabilities.HasFlag(DebuggerCapabilities.BreakOnStart);
            ButtonIdStepInto!.IsEnabled = Debugger != null && (debuggerState == DebuggerState.Break
                || (debuggerState == DebuggerState.None && supportsStepInto));

            ButtonIdStepOver!.IsEnabled = Debugger != null && (debuggerState == DebuggerState.Break
                || (debuggerState == DebuggerState.None && supportsStepInto));

            // Step Out needs an existing frame, so it is enabled only when suspended.
            ButtonIdStepOut!.IsEnabled = Debugger != null && debuggerState == DebuggerState.Break;
            ButtonIdEvaluate!.IsEnabled = debuggerState == DebuggerState.Break;

            // Enabled even without a debugger, because a null debugger counts as Idle.
            ButtonIdRunToCursor!.IsEnabled = debuggerState == DebuggerState.Break
                || debuggerState == DebuggerState.None;
        }

        private void UpdateDebugButtonsVisibility()
        {
            // Visibility and enabled state are separate: a hidden button can still be enabled, and
            // a visible one can be disabled.
            ButtonIdStartDebug!.IsVisible
                = allowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.Start);
            ButtonIdStartNoDebug!.IsVisible
                = allowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.StartWithoutDebug);
            ButtonIdCompile!.IsVisible
                = allowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.Compile);
            ButtonIdStopDebuging!.IsVisible
                = allowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.Stop);
            ButtonIdBreakAll!.IsVisible
                = allowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.Break);
            ButtonIdEvaluate!.IsVisible
                = allowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.EvaluateExpression);
            ButtonIdRunToCursor!.IsVisible
                = allowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.RunToCursor);
            ButtonIdStepInto!.IsVisible
                = allowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.StepInto);
            ButtonIdStepOver!.IsVisible
                = allowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.StepOver);
            ButtonIdStepOut!.IsVisible
                = allowedDebuggerCommands.HasFlag(AllowedDebuggerCommands.StepOut);
        }

        /// <summary>
        /// State changes may arrive on a worker thread, so the button update is sent to the UI
        /// thread.
        /// </summary>
        private void Debugger_StateChanged(object? sender, DebuggerStateChangedEventArgs e)
        {
            // Very important because this method is called not from UI thread!
            BaseObject.Invoke(UpdateDebugButtons);
        }

        private void InvokePreStartup()
        {
            // The event is raised before the listener or default pre-startup, so subscribers can
            // prepare before either runs.
            DebuggerPreStartup?.Invoke(this, EventArgs.Empty);

            // A listener returning true replaces the default pre-startup; with no listener, or on
            // false, the default runs.
            if (CommandsListener == null || !CommandsListener.PreStartup())
            {
                defaultCommands!.PreStartup();
            }
        }

        /// <summary>
        /// Tooltips are set again from StringConsts, so they follow whatever the current language
        /// makes those strings return.
        /// </summary>
        private void LoadFromResource()
        {
            MauiUtilities.SetToolTip(ButtonIdStartDebug, StringConsts.DebuggerStart);
            MauiUtilities.SetToolTip(ButtonIdStartDebug, StringConsts.DebuggerStart);
            MauiUtilities.SetToolTip(
                ButtonIdStartNoDebug,
                StringConsts.StartWithoutDebugging);

            MauiUtilities.SetToolTip(ButtonIdCompile, StringConsts.DebuggerCompile);

            MauiUtilities.SetToolTip(ButtonIdStopDebuging, StringConsts.DebuggerStop);

            MauiUtilities.SetToolTip(ButtonIdStepInto, StringConsts.DebuggerStepInto);

            MauiUtilities.SetToolTip(ButtonIdStepOver, StringConsts.DebuggerStepOver);

            MauiUtilities.SetToolTip(ButtonIdStepOut, StringConsts.DebuggerStepOut);

            MauiUtilities.SetToolTip(ButtonIdEvaluate, StringConsts.DebuggerEvaluate);

            MauiUtilities.SetToolTip(ButtonIdRunToCursor, StringConsts.RunToCursor);

            MauiUtilities.SetToolTip(ButtonIdBreakAll, StringConsts.DebuggerBreak);
        }

        /// <summary>
        /// Enables of disables colors for all images used by the <see cref="DebuggerControlToolBarView"/>.
        /// </summary>
        public static bool ColorImages = true;

        /// <summary>
        /// Gets or sets prefix used for embedded resources.
        /// </summary>
        public static string ResPrefix
            = "embres:Veldevik.Scripter.Debugger.UI.MAUI.Resources.Svg.";
    }
}

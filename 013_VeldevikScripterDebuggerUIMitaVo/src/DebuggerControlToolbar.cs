using System;
using System.ComponentModel;
using Veldevik.Common;
using Veldevik.Drawing;
using Veldevik.Scripter.Common;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents toolbar with buttons to controls script debugger.
    /// </summary>
    public class DebuggerControlToolbar : ToolBar
    {
        /// <summary>
        /// Gets or sets path of the images for the toolbar buttons.
        /// </summary>
        public static string ResPrefix = "embres:Veldevik.Scripter.Debugger.UI.MitaVo.Resources.Svg.";

        private bool isDebugEnabled = true;

        /// <summary>
        /// Held weakly, so the toolbar alone does not keep the controller alive; Controller returns
        /// null once it is collected.
        /// </summary>
        private WeakReferenceValue<DebuggerController?> debuggerController =
            new();

        /// <summary>
        /// Gets or sets a value indicating whether images are using colors.
        /// </summary>
        public virtual bool UseColorImages { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebuggerControlToolbar"/> class.
        /// </summary>
        public DebuggerControlToolbar()
        {
            // Button IDs are assigned in toolbar order; the separators split start, run control
            // and stepping groups.
            ButtonIdStartDebug = AddButtonStartDebug();
            ButtonIdStartNoDebug = AddButtonStartNoDebug();
            ButtonIdCompile = AddButtonCompile();
            AddSeparator();
            ButtonIdBreakAll = AddButtonBreakAll();
            ButtonIdStopDebugging = AddButtonStopDebugging();
            AddSeparator();
            ButtonIdStepInto = AddButtonStepInto();
            ButtonIdStepOver = AddButtonStepOver();
            ButtonIdStepOut = AddButtonStepOut();
            ButtonIdEvaluate = AddButtonEvaluate();
            ButtonIdRunToCursor = AddButtonRunToCursor();
            TextVisible = false;
        }

        /// <summary>
        /// Gets or sets the associated <see cref="DebuggerController"/>. Object must
        /// be assigned before controls are created.
        /// </summary>
        public virtual DebuggerController? Controller
        {
            get
            {
                return debuggerController.Value;
            }

            set
            {
                // The same controller is not subscribed twice.
                if (Controller == value)
                    return;

                // Handlers come off the old controller first, so it no longer drives this toolbar.
                if (Controller is not null)
                {
                    Controller.UpdateDebugButtonsEnabled -= OnUpdateDebugButtonsEnabled;
                    Controller.UpdateDebugButtonsVisible -= OnUpdateDebugButtonsVisible;
                }

                debuggerController.Value = value;

                if (Controller is not null)
                {
                    Controller.UpdateDebugButtonsEnabled += OnUpdateDebugButtonsEnabled;
                    Controller.UpdateDebugButtonsVisible += OnUpdateDebugButtonsVisible;
                }

                // The toolbar refreshes right away rather than waiting for the new controller's
                // first event; with null every button is disabled.
                OnUpdateDebugButtonsVisible(debuggerController, EventArgs.Empty);
                OnUpdateDebugButtonsEnabled(debuggerController, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether debug button is enabled.
        /// Note that this value is only an additional option to <see cref="Controller"/>.<see
        /// cref="DebuggerController.CanStartDebug" /> and other can-properties.
        /// </summary>
        /// <value><c>true</c> if button is enabled; otherwise, <c>false</c>.</value>
        public virtual bool IsDebugEnabled
        {
            get
            {
                return isDebugEnabled;
            }
            set
            {
                if (isDebugEnabled == value)
                    return;

                isDebugEnabled = value;
                OnUpdateDebugButtonsEnabled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets debugging methods allowed for the current <see cref="Controller"/>. If
        /// <see cref="Controller"/> is null, returns <see
        /// cref="DebuggerConsts.DefaultAllowedDebuggerCommands"/>.
        /// </summary>
        [Browsable(false)]
        public virtual AllowedDebuggerCommands AllowedDebuggerCommands
            => Controller?.AllowedDebuggerCommands ?? DebuggerConsts.DefaultAllowedDebuggerCommands;

        /// <summary>
        /// Gets unique ID of the Start Debugging button.
        /// </summary>
        public ObjectUniqueId ButtonIdStartDebug { get; internal set; }

        /// <summary>
        /// Gets unique ID of the Start Without Debugging button.
        /// </summary>
        public ObjectUniqueId ButtonIdStartNoDebug { get; internal set; }

        /// <summary>
        /// Gets unique ID of the Compile button.
        /// </summary>
        public ObjectUniqueId ButtonIdCompile { get; internal set; }

        /// <summary>
        /// Gets unique ID of the Break All button.
        /// </summary>
        public ObjectUniqueId ButtonIdBreakAll { get; internal set; }

        /// <summary>
        /// Gets unique ID of the Stop Debugging button.
        /// </summary>
        public ObjectUniqueId ButtonIdStopDebugging { get; internal set; }

        /// <summary>
        /// Gets unique ID of the Step Into button.
        /// </summary>
        public ObjectUniqueId ButtonIdStepInto { get; internal set; }

        /// <summary>
        /// Gets unique ID of the Step Over button.
        /// </summary>
        public ObjectUniqueId ButtonIdStepOver { get; internal set; }

        /// <summary>
        /// Gets unique ID of the Step Out button.
        /// </summary>
        public ObjectUniqueId ButtonIdStepOut { get; internal set; }

        /// <summary>
        /// Gets unique ID of the Quick Watch button.
        /// </summary>
        public ObjectUniqueId ButtonIdEvaluate { get; internal set; }

        /// <summary>
        /// Gets unique ID of the Run to Cursor button.
        /// </summary>
        public ObjectUniqueId ButtonIdRunToCursor { get; internal set; }

        /// <summary>
        /// Adds the toolbar button.
        /// </summary>
        /// <param name="text">The combination of the image caption and the name for the short help text.</param>
        /// <param name="resName">
        /// A string of the form: <c>embres:Veldevik.Scripter.Debugger.UI.MitaVo.Resources.Svg.debug-run.svg</c>.
        /// </param>
        /// <param name="keys">Shortcut keys for the button.</param>
        /// <param name="action">The method to handle the <see cref="Control.Click"/> event.</param>
        /// <param name="color">An image color. Use null to automatically choose color.</param>
        /// <returns>The unique identifier of the button.</returns>
        public virtual ObjectUniqueId AddButton(string text, string resName, Keys keys, Action action, LightDarkColor? color = null)
        {
            string success = text;

            // For instance, if success is "_Evaluate", then short help without underscore.
            string shortHelp = success.RemoveUnderscore();

            MonoSvgImage? image = null;

            if (!string.IsNullOrEmpty(resName))
            {
                // resName is appended to ResPrefix, so it must be a resource file name such as
                // debug-run.svg, not a full path.
                image = new MonoSvgImage(ResPrefix + resName);

                // A null color leaves the override for MonoSvgImage to choose.
                if (this.UseColorImages)
                    image.SetColorOverride(KnownSvgColor.Normal, color);
            }

            ObjectUniqueId id = AddSpeedBtn(success, image, shortHelp, (s, e) =>
            {
                // The click only queues the action as an idle task, so the command runs after the
                // click has been handled, not inside it.
                App.AddIdleTask(action);
            });

            // The shortcut is bound directly; duplicate key combinations are not checked here.
            SetToolShortcut(id, keys);

            return id;
        }

        /// <summary>
        /// Adds the "Start Debug" command button.
        /// </summary>
        /// <returns>The unique identifier of the button.</returns>
        public virtual ObjectUniqueId AddButtonStartDebug()
            => AddButton(StringConsts.DebuggerStart, "debug-run.svg", Keys.F5, () =>
                Controller?.StartDebug(), DebugMenu.StartButtonColor);

        /// <summary>
        /// Adds the "Start Without Debug" command button.
        /// </summary>
        /// <returns>The unique identifier of the button.</returns>
        public ObjectUniqueId AddButtonStartNoDebug() => AddButton(
            StringConsts.StartWithoutDebugging, "debug-run-nodebug.svg", Keys.Control | Keys.F5,
            () => Controller?.StartWithoutDebug(), DebugMenu.StartButtonColor);

        /// <summary>
        /// Adds the "Compile" command button.
        /// </summary>
        /// <returns>The unique identifier of the button.</returns>
        public ObjectUniqueId AddButtonCompile()
            => AddButton(StringConsts.DebuggerCompile, "debug-compile.svg", Keys.F6,
                () => Controller?.Compile(), DebugMenu.StartButtonColor);

        /// <summary>
        /// Adds the "Debug » Break All" command button.
        /// </summary>
        /// <returns>The unique identifier of the button.</returns>
        public ObjectUniqueId AddButtonBreakAll()
            => AddButton(StringConsts.DebuggerBreak, "debug-break-all.svg", Keys.Control | Keys.Alt | Keys.Pause,
                () => Controller?.DebugBreak());

        /// <summary>
        /// Adds the "Debug » Stop Debugging" command button.
        /// </summary>
        /// <returns>The unique identifier of the button.</returns>
        public ObjectUniqueId AddButtonStopDebugging()
            => AddButton(StringConsts.DebuggerStop, "debug-stop.svg", Keys.Shift | Keys.F5,
                () => Controller?.StopDebug(), DebugMenu.StopButtonColor);

        /// <summary>
        /// Adds the "Step Into" command button.
        /// </summary>
        /// <returns>The unique identifier of the button.</returns>
        public ObjectUniqueId AddButtonStepInto()
            => AddButton(StringConsts.DebuggerStepInto, "debug-step-in.svg", Keys.F11,
                () => Controller?.StepInto(), DebugMenu.StepIntoButtonColor);

        /// <summary>
        /// Adds the "Step Over" command button.
        /// </summary>
        /// <returns>The unique identifier of the button.</returns>
        public ObjectUniqueId AddButtonStepOver()
            => AddButton(StringConsts.DebuggerStepOver, "debug-step-over.svg", Keys.F10,
                () => Controller?.StepOver(), DebugMenu.StepOverButtonColor);

        /// <summary>
        /// Adds the "Step Out" command button.
        /// </summary>
        /// <returns>The unique identifier of the button.</returns>
        public ObjectUniqueId AddButtonStepOut()
            => AddButton(StringConsts.DebuggerStepOut, "debug-step-out.svg", Keys.Shift | Keys.F11,
                () => Controller?.StepOut(), DebugMenu.StepOutButtonColor);

        /// <summary>
        /// Adds the "Quick Watch" command button.
        /// </summary>
        /// <returns>The unique identifier of the button.</returns>
        public ObjectUniqueId AddButtonEvaluate()
            => AddButton(StringConsts.DebuggerEvaluate, "evaluate.svg", Keys.Shift | Keys.F9,
                () => Controller?.EvalExpression(), LightDarkColors.Blue);

        /// <summary>
        /// Adds the "Run To Cursor" command button.
        /// </summary>
        /// <returns>The unique identifier of the button.</returns>
        public ObjectUniqueId AddButtonRunToCursor()
            => AddButton(
                StringConsts.RunToCursor,
                string.Empty,
                Keys.Control | Keys.F10,
                () => Controller?.RunToCursor(),
                LightDarkColors.Blue);

        /// <summary>
        /// Localizes content.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Updates buttons enabled state from <see cref="Controller"/>.
        /// </summary>
        public virtual void UpdateDebugButtonsEnabled()
        {
            BaseObject.Invoke(() =>
            {
                // A null controller gives null, which counts as disabled; IsDebugEnabled can only
                // disable a button, never enable it.
                bool IsButtonEnabled(bool? enabled) => IsDebugEnabled && enabled == true;

                SetToolEnabled(this.ButtonIdStartDebug, IsButtonEnabled(Controller?.CanStartDebug));
                // The hint follows the state, so Continue is shown while a session is paused.
                SetToolShortHelp(this.ButtonIdStartDebug, Controller?.StartDebugMenuText);
                SetToolEnabled(this.ButtonIdStartNoDebug, IsButtonEnabled(Controller?.CanStartWithoutDebug));
                SetToolEnabled(this.ButtonIdCompile, IsButtonEnabled(Controller?.CanCompile));
                SetToolEnabled(this.ButtonIdStopDebugging, IsButtonEnabled(Controller?.CanStop));
                SetToolEnabled(this.ButtonIdBreakAll, IsButtonEnabled(Controller?.CanBreak));
                SetToolEnabled(this.ButtonIdStepInto, IsButtonEnabled(Controller?.CanStepInto));
                SetToolEnabled(this.ButtonIdStepOver, IsButtonEnabled(Controller?.CanStepOver));
                SetToolEnabled(this.ButtonIdStepOut, IsButtonEnabled(Controller?.CanStepOut));
                SetToolEnabled(this.ButtonIdEvaluate, IsButtonEnabled(Controller?.CanEvaluate));
                SetToolEnabled(this.ButtonIdRunToCursor, IsButtonEnabled(Controller?.CanRunToCursor));
            });
        }

        /// <summary>
        /// Updates buttons visible state from <see cref="Controller"/>.
        /// </summary>
        public virtual void UpdateDebugButtonsVisible()
        {
            BaseObject.Invoke(() =>
            {
                // Each button is shown only when its flag is set in AllowedDebuggerCommands; with
                // no controller the defaults apply.
                SetToolVisible(
                    this.ButtonIdStartDebug,
                    (this.AllowedDebuggerCommands &
                        AllowedDebuggerCommands.Start) != 0);

                SetToolVisible(
                    this.ButtonIdStartNoDebug,
                    (this.AllowedDebuggerCommands &
                        AllowedDebuggerCommands.StartWithoutDebug) != 0);

                SetToolVisible(
                    this.ButtonIdCompile,
                    (this.AllowedDebuggerCommands &
                        AllowedDebuggerCommands.Compile) != 0);

                SetToolVisible(
                    this.ButtonIdStopDebugging,
                    (this.AllowedDebuggerCommands &
                        AllowedDebuggerCommands.Stop) != 0);

                SetToolVisible(
                    this.ButtonIdBreakAll,
                    (this.AllowedDebuggerCommands &
                        AllowedDebuggerCommands.Break) != 0);

                SetToolVisible(
                    this.ButtonIdEvaluate,
                    (this.AllowedDebuggerCommands &
                        AllowedDebuggerCommands.EvaluateExpression) != 0);

                SetToolVisible(
                    this.ButtonIdRunToCursor,
                    (this.AllowedDebuggerCommands &
                        AllowedDebuggerCommands.RunToCursor) != 0);


                SetToolVisible(
                    this.ButtonIdStepInto,
                    (this.AllowedDebuggerCommands &
                        AllowedDebuggerCommands.StepInto) != 0);

                SetToolVisible(
                    this.ButtonIdStepOver,
                    (this.AllowedDebuggerCommands &
                        AllowedDebuggerCommands.StepOver) != 0);

                SetToolVisible(
                    this.ButtonIdStepOut,
                    (this.AllowedDebuggerCommands &
                        AllowedDebuggerCommands.StepOut) != 0);
            });
        }

        /// <summary>
        /// Called when <see cref="DebuggerController.UpdateDebugButtonsVisible"/> event occurs
        /// to update buttons visible state.
        /// </summary>
        protected void OnUpdateDebugButtonsVisible(object? sender, EventArgs e)
        {
            UpdateDebugButtonsVisible();
        }

        /// <summary>
        /// Called when <see cref="DebuggerController.UpdateDebugButtonsEnabled"/> event occurs
        /// to update buttons enabled state.
        /// </summary>
        protected void OnUpdateDebugButtonsEnabled(object? sender, EventArgs e)
        {
            UpdateDebugButtonsEnabled();
        }

        private void LoadFromResource()
        {
            // Only the hints are reset; the start button returns to the Start text until the next
            // enabled-state update.
            SetToolShortHelp(this.ButtonIdStartDebug, StringConsts.DebuggerStart);
            SetToolShortHelp(this.ButtonIdStartNoDebug, StringConsts.StartWithoutDebugging);
            SetToolShortHelp(this.ButtonIdCompile, StringConsts.DebuggerCompile);
            SetToolShortHelp(this.ButtonIdStopDebugging, StringConsts.DebuggerStop);
            SetToolShortHelp(this.ButtonIdStepInto, StringConsts.DebuggerStepInto);
            SetToolShortHelp(this.ButtonIdStepOver, StringConsts.DebuggerStepOver);
            SetToolShortHelp(this.ButtonIdStepOut, StringConsts.DebuggerStepOut);
            SetToolShortHelp(this.ButtonIdEvaluate, StringConsts.DebuggerEvaluate);
            SetToolShortHelp(this.ButtonIdRunToCursor, StringConsts.RunToCursor);
            SetToolShortHelp(this.ButtonIdBreakAll, StringConsts.DebuggerBreak);
        }
    }
}

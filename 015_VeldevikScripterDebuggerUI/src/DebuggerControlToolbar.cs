/*
 * Builds a Windows Forms toolbar of debugger buttons (compile, start or continue, start without
 * debugging, stop, break, step into/over/out, run to cursor, evaluate) and keeps their enabled
 * state in step with an attached script debugger. Assigning Debugger subscribes to its
 * StateChanged event, and each state change recomputes which buttons are enabled, while the
 * AllowedDebuggerCommands flags decide which buttons are visible. Each click first offers the
 * command to CommandsListener; only when no listener is set, or it returns false, does the
 * matching method on the default command object bound to the current debugger run. Start-type
 * actions raise DebuggerPreStartup and a PreStartup step before the command itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Veldevik.Common;
using System.Drawing;

namespace Veldevik.Scripter.Debugger.UI
{
    public class DebuggerControlToolbar : ToolStrip
    {
        /// <summary>
        /// The debugger whose StateChanged event this toolbar handles while it is assigned.
        /// </summary>
        IScriptDebuggerBase debugger;

        /// <summary>
        /// Fallback command executor, rebuilt for each debugger assigned; the constructor creates
        /// one with no debugger.
        /// </summary>
        IDebuggerUICommands defaultCommands;

        /// <summary>
        /// Raised by InvokePreStartup before start, start-without-debug, and steps taken while the
        /// debugger is not started.
        /// </summary>
        public event EventHandler DebuggerPreStartup;

        ToolStripButton tsbStartDebug;

        ToolStripButton tsbStartWithoutDebug;

        ToolStripButton tsbCompile;

        ToolStripButton tsbStopDebug;

        ToolStripButton tsbBreak;

        ToolStripButton tsbStepInto;

        ToolStripButton tsbStepOver;

        ToolStripButton tsbStepOut;

        ToolStripButton tsbEvaluateExpression;

        ToolStripButton tsbRunToCursor;

        /// <summary>
        /// Flag set with one bit per button; a button is visible only when its bit is set.
        /// </summary>
        AllowedDebuggerCommands allowedDebuggerCommands =
            DebuggerConsts.DefaultAllowedToolbarCommands;

        /// <summary>
        /// Appended to each image resource name; changing it reloads every image.
        /// </summary>
        string imagesResourceNameSuffix;

        public DebuggerControlToolbar()
        {
            InitializeComponent();

            defaultCommands = new DefaultDebuggerUICommands(null);

            UpdateDebugButtons();

            UpdateDebugButtonsVisibility();
        }

        [Category("Appearance")]
        [EditorAttribute("Veldevik.Design.FlagEnumerationEditor, Veldevik.Editor.Design.v10",
            typeof(System.Drawing.Design.UITypeEditor))]
        public AllowedDebuggerCommands AllowedDebuggerCommands
        {
            get
            {
                return allowedDebuggerCommands;
            }

            set
            {
                // Only a real change triggers a visibility update.
                if (allowedDebuggerCommands != value)
                {
                    allowedDebuggerCommands = value;
                    OnAllowedDebuggerCommandsChanged();
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                // Reference comparison, so assigning the same instance again does not subscribe
                // the handler a second time.
                if (!ReferenceEquals(debugger, value))
                {
                    // Unsubscribing first stops the old debugger's state changes from updating
                    // this toolbar after it is replaced.
                    if (debugger is not null)
                        debugger.StateChanged -= Debugger_StateChanged;

                    debugger = value;

                    // The default commands must target the new debugger, so they are recreated
                    // here.
                    defaultCommands = new DefaultDebuggerUICommands(debugger);

                    if (debugger is not null)
                        debugger.StateChanged += Debugger_StateChanged;

                    UpdateDebugButtons();
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDebuggerUICommands DefaultCommands
        {
            get
            {
                return defaultCommands;
            }
        }

        /// <summary>
        /// Optional handler asked first for every command; returning true marks the command handled
        /// and skips the default command.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDebuggerUICommands CommandsListener
        {
            get;

            set;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ImagesResourceNameSuffix
        {
            get => imagesResourceNameSuffix;
            set
            {
                // Skipping equal values avoids reloading all images from resources.
                if (imagesResourceNameSuffix == value)
                    return;
                imagesResourceNameSuffix = value;
                InitImages();
            }
        }

        /// <summary>
        /// Designer serialization hook: the property is written only when it differs from the
        /// default flag set.
        /// </summary>
        public virtual bool ShouldSerializeAllowedDebuggerCommands()
        {
            return allowedDebuggerCommands != DebuggerConsts.DefaultAllowedToolbarCommands;
        }

        /// <summary>
        /// Rereads all tooltip texts; the Start tooltip still depends on the current debugger
        /// state.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        protected virtual void OnAllowedDebuggerCommandsChanged()
        {
            UpdateDebugButtonsVisibility();
        }

        /// <summary>
        /// With a null suffix, "Break" resolves to
        /// "Veldevik.Scripter.Debugger.UI.Resources.Break.png" and its high-DPI form to
        /// "...Resources.Break_HighDpi.png", since "_HighDpi" goes before the suffix; both loaders
        /// are deferred lambdas passed to DisplayScaledImage, whose Image is returned.
        /// </summary>
        private static Image LoadImage(string imageName, string suffix)
        {
            Func<string, Image> getImage = (name) =>
            {
                return Image.FromStream(
                typeof(DebuggerControlToolbar).Assembly.GetManifestResourceStream(
                    $"Veldevik.Scripter.Debugger.UI.Resources.{name}{suffix}.png"));
            };

            return new DisplayScaledImage(
                () => getImage(imageName),
                () => getImage(imageName + "_HighDpi")).Image;
        }

        /// <summary>
        /// Control.Invoke runs the action synchronously on the thread that owns the handle; when no
        /// handle has been created yet, the action does not run at all.
        /// </summary>
        void Invoke(Action action)
        {
            if (IsHandleCreated)
                base.Invoke(action);
        }

        void UpdateDebugButtons()
        {
            Invoke(() =>
            {
                // With no debugger the state counts as None. For example, in Break, Start is
                // enabled with the Continue tooltip, Compile and Break are disabled, and Stop,
                // steps, Evaluate and Run to Cursor are enabled.
                var state = Debugger is not null ? Debugger.State : DebuggerState.None;
                tsbStartDebug.Enabled = tsbStartWithoutDebug.Enabled =
                    Debugger is not null && (state == DebuggerState.None || state == DebuggerState.Break);
                tsbStartDebug.ToolTipText = state == DebuggerState.None ?
                    StringConsts.DebuggerStart : StringConsts.DebuggerContinue;
                tsbCompile.Enabled = Debugger is not null && state == DebuggerState.None;
                tsbStartDebug.ToolTipText = state == DebuggerState.None ?
                    StringConsts.DebuggerStart : StringConsts.DebuggerContinue;
                // Needs no null check: a missing debugger yields None, which already disables
                // Stop.
                tsbStopDebug.Enabled = state != DebuggerState.None &&
                    state != DebuggerState.Stopping;
                tsbBreak.Enabled = (state == DebuggerState.Running);
                // True when the debugger reports the BreakOnStart capability; with it, Step Into
                // and Step Over are also enabled in state None.
                bool hasNoDebugging = Debugger != null && (Debugger.Capabilities &
                    DebuggerCapabilities.BreakOnStart) != 0;
                tsbStepOver.Enabled = tsbStepInto.Enabled = Debugger is not null &&
                    (state == DebuggerState.Break || ((state == DebuggerState.None) &&
                    hasNoDebugging));
                tsbStepOut.Enabled = (Debugger is not null) && (state ==
                    DebuggerState.Break);
                tsbEvaluateExpression.Enabled = (state == DebuggerState.Break);
                tsbRunToCursor.Enabled = (state == DebuggerState.Break) ||
                    (state == DebuggerState.None);
            });
        }

        void UpdateDebugButtonsVisibility()
        {
            Invoke(() =>
            {
                // Visibility depends only on the flags and enabled state only on the debugger
                // state, so a hidden button can still be enabled.
                tsbStartDebug.Visible = (allowedDebuggerCommands &
                    AllowedDebuggerCommands.Start) != 0;
                tsbStartWithoutDebug.Visible = (allowedDebuggerCommands &
                    AllowedDebuggerCommands.StartWithoutDebug) != 0;
                tsbCompile.Visible = (allowedDebuggerCommands &
                    AllowedDebuggerCommands.Compile) != 0;
                tsbStopDebug.Visible = (allowedDebuggerCommands &
                    AllowedDebuggerCommands.Stop) != 0;
                tsbBreak.Visible = (allowedDebuggerCommands &
                    AllowedDebuggerCommands.Break) != 0;
                tsbEvaluateExpression.Visible = (allowedDebuggerCommands &
                    AllowedDebuggerCommands.EvaluateExpression) != 0;
                tsbRunToCursor.Visible = (allowedDebuggerCommands &
                    AllowedDebuggerCommands.RunToCursor) != 0;
                tsbStepInto.Visible = (allowedDebuggerCommands &
                    AllowedDebuggerCommands.StepInto) != 0;
                tsbStepOver.Visible = (allowedDebuggerCommands &
                    AllowedDebuggerCommands.StepOver) != 0;
                tsbStepOut.Visible = (allowedDebuggerCommands &
                    AllowedDebuggerCommands.StepOut) != 0;
            });
        }

        /// <summary>
        /// Each state change of the attached debugger recomputes the enabled state of every button.
        /// </summary>
        void Debugger_StateChanged(object sender, DebuggerStateChangedEventArgs e)
        {
            UpdateDebugButtons();
        }

        /// <summary>
        /// The Items order sets the display order, so Compile appears first. Stop and Break start
        /// disabled, and Evaluate and Run to Cursor start hidden until the constructor applies the
        /// visibility flags.
        /// </summary>
        void InitializeComponent()
        {
            tsbStartDebug = new ToolStripButton();
            tsbStartWithoutDebug = new ToolStripButton();
            tsbCompile = new ToolStripButton();
            tsbStopDebug = new ToolStripButton();
            tsbBreak = new ToolStripButton();
            tsbStepInto = new ToolStripButton();
            tsbStepOver = new ToolStripButton();
            tsbStepOut = new ToolStripButton();
            tsbEvaluateExpression = new ToolStripButton();
            tsbRunToCursor = new ToolStripButton();
            Items.AddRange(new ToolStripItem[]
            {
                this.tsbCompile,
                this.tsbStartDebug,
                this.tsbStartWithoutDebug,
                this.tsbStopDebug,
                this.tsbBreak,
                this.tsbStepInto,
                this.tsbStepOver,
                this.tsbStepOut,
                this.tsbRunToCursor,
                this.tsbEvaluateExpression});
            tsbStartDebug.ImageTransparentColor = Color.Black;
            tsbStartDebug.Name = "tsbStartDebug";
            tsbStartDebug.Size = new Size(23, 22);
            tsbStartDebug.ToolTipText = StringConsts.DebuggerStart;
            tsbStartDebug.Click += new EventHandler(this.StartDebugMenuItem_Click);
            tsbStartWithoutDebug.ImageTransparentColor = Color.Black;
            tsbStartWithoutDebug.Name = "tsbStartWithoutDebug";
            tsbStartWithoutDebug.Size = new Size(23, 22);
            tsbStartWithoutDebug.ToolTipText = StringConsts.StartWithoutDebugging;
            tsbStartWithoutDebug.Click += new EventHandler(this.StartWithoutDebugMenuItem_Click);
            tsbCompile.ImageTransparentColor = Color.Black;
            tsbCompile.Name = "tsbCompile";
            tsbCompile.Size = new Size(23, 22);
            tsbCompile.ToolTipText = StringConsts.DebuggerCompile;
            tsbCompile.Click += new EventHandler(this.CompileMenuItem_Click);
            tsbStopDebug.Enabled = false;
            tsbStopDebug.Name = "tsbStopDebug";
            tsbStopDebug.Size = new Size(23, 22);
            tsbStopDebug.ToolTipText = StringConsts.DebuggerStop;
            tsbStopDebug.Click += new EventHandler(this.StopDebugMenuItem_Click);
            tsbBreak.Enabled = false;
            tsbBreak.Name = "tsbBreak";
            tsbBreak.Size = new Size(23, 22);
            tsbBreak.ToolTipText = StringConsts.DebuggerBreak;
            tsbBreak.Click += new EventHandler(this.DebugBreakMenuItem_Click);
            tsbStepInto.Name = "tsbStepInto";
            tsbStepInto.Size = new Size(23, 22);
            tsbStepInto.ToolTipText = StringConsts.DebuggerStepInto;
            tsbStepInto.Click += new EventHandler(this.StepIntoMenuItem_Click);
            tsbStepOver.Name = "tsbStepOver";
            tsbStepOver.Size = new Size(23, 22);
            tsbStepOver.ToolTipText = StringConsts.DebuggerStepOver;
            tsbStepOver.Click += new EventHandler(this.StepOverMenuItem_Click);
            tsbStepOut.Name = "tsbStepOut";
            tsbStepOut.Size = new Size(23, 22);
            tsbStepOut.ToolTipText = StringConsts.DebuggerStepOut;
            tsbStepOut.Click += new EventHandler(this.StepOutMenuItem_Click);
            tsbEvaluateExpression.Name = "tsbEvaluateExpression";
            tsbEvaluateExpression.Size = new Size(23, 22);
            tsbEvaluateExpression.ToolTipText = StringConsts.DebuggerEvaluate;
            tsbEvaluateExpression.Visible = false;
            tsbEvaluateExpression.Click += new EventHandler(this.EvaluateExpressionMenuItem_Click);
            tsbRunToCursor.Name = "tsbRunToCursor";
            tsbRunToCursor.Size = new Size(23, 22);
            tsbRunToCursor.ToolTipText = StringConsts.RunToCursor;
            tsbRunToCursor.Visible = false;
            tsbRunToCursor.Click += new EventHandler(this.RunToCursorMenuItem_Click);

            InitImages();
        }

        void InvokePreStartup()
        {
            // Subscribers are notified before either PreStartup runs.
            DebuggerPreStartup?.Invoke(this, EventArgs.Empty);
            // The default PreStartup runs only when there is no listener or the listener returns
            // false.
            if (CommandsListener is null || !CommandsListener.PreStartup())
            {
                defaultCommands.PreStartup();
            }
        }

        void StartDebugMenuItem_Click(object sender, EventArgs e)
        {
            // The Start button doubles as Continue once the debugger has started.
            if (Debugger.IsStarted)
            {
                if (CommandsListener is not null &&
                    CommandsListener.Continue())
                {
                    return;
                }

                defaultCommands.Continue();
            }
            else
            {
                // A click during Startup is ignored, so a start already in progress does not get a
                // second pre-startup or start.
                if (Debugger.State == DebuggerState.Startup)
                    return;
                InvokePreStartup();
                if (CommandsListener is not null &&
                    CommandsListener.Start())
                {
                    return;
                }

                defaultCommands.Start();
            }
        }

        void StartWithoutDebugMenuItem_Click(object sender, EventArgs e)
        {
            // Same Startup guard as the Start button.
            if (Debugger.State == DebuggerState.Startup)
                return;
            InvokePreStartup();
            if (CommandsListener is not null &&
                CommandsListener.StartWithoutDebug())
            {
                return;
            }

            defaultCommands.StartWithoutDebug();
        }

        void ContinueMenuItem_Click(object sender, EventArgs e)
        {
            if (CommandsListener is not null && CommandsListener.Continue())
                return;
            defaultCommands.Continue();
        }

        void CompileMenuItem_Click(object sender, EventArgs e)
        {
            if (CommandsListener is not null && CommandsListener.Compile())
                return;
            defaultCommands.Compile();
        }

        void StopDebugMenuItem_Click(object sender, EventArgs e)
        {
            if (CommandsListener is not null && CommandsListener.Stop())
                return;
            defaultCommands.Stop();
        }

        void DebugBreakMenuItem_Click(object sender, EventArgs e)
        {
            if (CommandsListener is not null && CommandsListener.Break())
                return;
            defaultCommands.Break();
        }

        void StepIntoMenuItem_Click(object sender, EventArgs e)
        {
            // When not started, a step gets the same pre-startup sequence as Start.
            if (!Debugger.IsStarted)
                InvokePreStartup();
            if (CommandsListener is not null &&
                CommandsListener.StepInto())
            {
                return;
            }

            defaultCommands.StepInto();
        }

        void StepOverMenuItem_Click(object sender, EventArgs e)
        {
            if (!Debugger.IsStarted)
                InvokePreStartup();
            if (CommandsListener is not null &&
                CommandsListener.StepOver())
            {
                return;
            }

            defaultCommands.StepOver();
        }

        void StepOutMenuItem_Click(object sender, EventArgs e)
        {
            if (!Debugger.IsStarted)
                InvokePreStartup();
            if (CommandsListener is not null &&
                CommandsListener.StepOut())
            {
                return;
            }

            defaultCommands.StepOut();
        }

        void EvaluateExpressionMenuItem_Click(object sender, EventArgs e)
        {
            if (CommandsListener is not null &&
                CommandsListener.EvaluateExpression())
            {
                return;
            }

            defaultCommands.EvaluateExpression();
        }

        void RunToCursorMenuItem_Click(object sender, EventArgs e)
        {
            if (CommandsListener is not null &&
                CommandsListener.RunToCursor())
            {
                return;
            }

            defaultCommands.RunToCursor();
        }

        /// <summary>
        /// Called from InitializeComponent and whenever ImagesResourceNameSuffix changes.
        /// </summary>
        void InitImages()
        {
            tsbStepInto.Image = LoadImage("StepIn", ImagesResourceNameSuffix);
            tsbStepOver.Image = LoadImage("StepOver", ImagesResourceNameSuffix);
            tsbStepOut.Image = LoadImage("StepOut", ImagesResourceNameSuffix);
            tsbBreak.Image = LoadImage("Break", ImagesResourceNameSuffix);
            tsbStartDebug.Image = LoadImage("StartDebug", ImagesResourceNameSuffix);
            tsbStartWithoutDebug.Image = LoadImage("StartWithoutDebug", ImagesResourceNameSuffix);
            tsbCompile.Image = LoadImage("Compile", ImagesResourceNameSuffix);
            tsbStopDebug.Image = LoadImage("StopDebug", ImagesResourceNameSuffix);
            tsbEvaluateExpression.Image = LoadImage("Evaluate", ImagesResourceNameSuffix);
        }

        void LoadFromResource()
        {
            // Same state rule as UpdateDebugButtons: Start text in None, or when no debugger is
            // attached, and Continue text otherwise.
            tsbStartDebug.ToolTipText = (Debugger is not null ? Debugger.State : DebuggerState.None) ==
                DebuggerState.None ? StringConsts.DebuggerStart : StringConsts.DebuggerContinue;
            tsbStartWithoutDebug.ToolTipText = StringConsts.StartWithoutDebugging;
            tsbCompile.ToolTipText = StringConsts.DebuggerCompile;
            tsbStopDebug.ToolTipText = StringConsts.DebuggerStop;
            tsbStepInto.ToolTipText = StringConsts.DebuggerStepInto;
            tsbStepOver.ToolTipText = StringConsts.DebuggerStepOver;
            tsbStepOut.ToolTipText = StringConsts.DebuggerStepOut;
            tsbEvaluateExpression.ToolTipText = StringConsts.DebuggerEvaluate;
            tsbRunToCursor.ToolTipText = StringConsts.RunToCursor;
            tsbBreak.ToolTipText = StringConsts.DebuggerBreak;
        }
    }
}

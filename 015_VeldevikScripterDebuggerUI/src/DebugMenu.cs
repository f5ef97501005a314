/*
 * Builds a Debug drop-down menu whose items drive an IScriptDebuggerBase. Each item's Click
 * handler first offers the command to CommandsListener. When the listener is absent or returns
 * false, it falls back to defaultCommands, a DefaultDebuggerUICommands bound to the current
 * Debugger. AllowedDebuggerCommands flags decide which items are visible, while the debugger's
 * state decides which are enabled. Enablement is refreshed on the debugger's StateChanged event,
 * when the drop-down opens, and when Debugger is replaced. Start and the step commands first run
 * the pre-startup sequence when the debugger is missing or not yet started.
 */
using System;
using System.Collections.Generic;
using Veldevik.Scripter;
using System.Windows.Forms;
using Veldevik.Common;
using System.ComponentModel;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// Represents Debug menu for the <see cref="IScriptDebuggerBase"/>.
    /// </summary>
    public class DebugMenu : ToolStripMenuItem
    {
        /// <summary>
        /// Current debugger. Its StateChanged subscription is moved in the Debugger setter, so
        /// assign it only through that property.
        /// </summary>
        IScriptDebuggerBase debugger;
        /// <summary>
        /// Fallback command handler, recreated whenever Debugger changes so that it targets the
        /// current debugger; it starts out bound to null.
        /// </summary>
        IDebuggerUICommands defaultCommands;

        /// <summary>
        /// Creates new instance of the <see cref="DebugMenu"/> class.
        /// </summary>
        public DebugMenu()
        {
            // Must run first, because it creates the menu item fields that
            // UpdateDebugButtonsVisibility writes to.
            InitializeComponent();
            // Bound to null until Debugger is assigned, so clicks made before then still have a
            // handler to fall back to.
            defaultCommands = new DefaultDebuggerUICommands(null);
            this.DropDownOpening += DebugMenu_DropDownOpening;
            // Applies the default allowed-command flags from the field initializer; enabled states
            // wait for the first UpdateDebugButtons.
            UpdateDebugButtonsVisibility();
        }

        ToolStripMenuItem miStartDebug;
        ToolStripMenuItem miStartWithoutDebug;
        ToolStripMenuItem miCompile;
        ToolStripMenuItem miStopDebug;
        ToolStripMenuItem miDebugBreak;
        ToolStripMenuItem miStepInto;
        ToolStripMenuItem miStepOver;
        ToolStripMenuItem miStepOut;
        ToolStripMenuItem miEvaluate;
        ToolStripMenuItem miRunToCursor;
        /// <summary>
        /// Null until ImagesResourceNameSuffix is set, so the constructor loads the images without
        /// any suffix.
        /// </summary>
        string imagesResourceNameSuffix;

        /// <summary>
        /// Bit flags; each flag that is set makes one menu item visible.
        /// </summary>
        AllowedDebuggerCommands allowedDebuggerCommands = DebuggerConsts.DefaultAllowedDebuggerCommands;

        /// <summary>
        /// Allowed debugger commands.
        /// </summary>
        [Category("Appearance")]
        [Editor("Veldevik.Design.FlagEnumerationEditor, Veldevik.Editor.Design.v10", typeof(System.Drawing.Design.UITypeEditor))]
        public AllowedDebuggerCommands AllowedDebuggerCommands
        {
            get
            {
                return allowedDebuggerCommands;
            }

            set
            {
                // Visibility is recomputed only when the value actually changes.
                if(allowedDebuggerCommands != value)
                {
                    allowedDebuggerCommands = value;
                    OnAllowedDebuggerCommandsChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when user clicks Run menu item and the debugger is not initialized.
        /// </summary>
        public event EventHandler DebuggerPreStartup;

        /// <summary>
        /// Returns true if the <see cref="AllowedDebuggerCommands"/> property should be serialized into the designer; otherwise, false.
        /// </summary>
        public virtual bool ShouldSerializeAllowedDebuggerCommands()
        {
            // Follows the Windows Forms designer ShouldSerialize naming pattern: the property is
            // written only when it differs from the default flags.
            return !(allowedDebuggerCommands == DebuggerConsts.DefaultAllowedDebuggerCommands);
        }

        /// <summary>
        /// Returns an object that contains basic debugger commands. <see cref="IDebuggerUICommands"/>.
        /// </summary>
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
        /// Gets or sets <see cref="IScriptDebuggerBase"/> instance that will be used to 
        /// respond to the menu events.
        /// </summary>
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
                if(debugger != value)
                {
                    // Unsubscribes from the old debugger first, so that it stops refreshing this
                    // menu once it has been replaced.
                    if(debugger != null)
                    {
                        debugger.StateChanged -= new EventHandler<DebuggerStateChangedEventArgs>(Debugger_StateChanged);
                    }

                    debugger = value;

                    if(debugger != null)
                    {
                        debugger.StateChanged += new EventHandler<DebuggerStateChangedEventArgs>(Debugger_StateChanged);
                    }

                    // A new command object is created for each debugger instead of retargeting the
                    // old one, so DefaultCommands returns a different instance after every change.
                    defaultCommands = new DefaultDebuggerUICommands(debugger);

                    // Both visibility and enablement are refreshed, because the new debugger may
                    // be null or may be in any state.
                    UpdateDebugButtonsVisibility();
                    UpdateDebugButtons();
                }
            }
        }

        /// <summary>
        /// Gets or sets custom events handler object. If it is not <c>null</c>, the defined object methods
        /// handle debug commands events.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDebuggerUICommands CommandsListener
        {
            get;
            set;
        }

        /// <summary>
        /// Builds "Veldevik.Scripter.Debugger.UI.Resources.&lt;name&gt;&lt;suffix&gt;.png". A null
        /// suffix formats as empty, so "Compile" gives "...Resources.Compile.png". The high-DPI
        /// loader inserts "_HighDpi" before the suffix, giving "Compile_HighDpi&lt;suffix&gt;.png".
        /// DisplayScaledImage decides which loader is used.
        /// </summary>
        private static System.Drawing.Image LoadImage(string imageName, string suffix)
        {
            Func<string, System.Drawing.Image> getImage = (string name) =>
            {
                var stream = typeof(DebugMenu).Assembly.GetManifestResourceStream(string.Format
                    ("Veldevik.Scripter.Debugger.UI.Resources.{0}{1}.png", name, suffix));
                return System.Drawing.Image.FromStream(stream);
            };

            var image = new DisplayScaledImage(() => { return getImage(imageName); },
                () => { return getImage(imageName + "_HighDpi"); });
            return image.Image;
        }

        /// <summary>
        /// Matches the caption Text, not Name, using a culture-sensitive, case-sensitive
        /// comparison, and returns null when no item matches. Every drop-down item is created as a
        /// ToolStripMenuItem, so the foreach cast holds.
        /// </summary>
        private ToolStripMenuItem FindMenuItem(string name)
        {
            foreach (ToolStripMenuItem mi in DropDownItems)
            {
                if (string.Compare(mi.Text, name) == 0)
                    return mi;
            }

            return null;
        }
        
        /// <summary>
        /// Refreshing on open also covers state changes whose update was dropped while the menu had
        /// no owner handle.
        /// </summary>
        void DebugMenu_DropDownOpening(object sender, EventArgs e)
        {
            UpdateDebugButtons();
        }

        /// <summary>
        /// Keeps the enabled states current while the menu is closed, which also governs whether
        /// the shortcut keys act.
        /// </summary>
        void Debugger_StateChanged(object sender, DebuggerStateChangedEventArgs e)
        {
            UpdateDebugButtons();
        }

        void InitializeComponent()
        {
            miCompile = new ToolStripMenuItem();
            miStartDebug = new ToolStripMenuItem();
            miStartWithoutDebug = new ToolStripMenuItem();
            miStopDebug = new ToolStripMenuItem();
            miDebugBreak = new ToolStripMenuItem();
            miStepInto = new ToolStripMenuItem();
            miStepOver = new ToolStripMenuItem();
            miStepOut = new ToolStripMenuItem();
            miEvaluate = new ToolStripMenuItem();
            miRunToCursor = new ToolStripMenuItem();
    
            DropDownItems.AddRange(new ToolStripItem[] { 
                miCompile,
                miStartDebug,
                miStartWithoutDebug,
                miStopDebug,
                miDebugBreak,
                miStepInto,
                miStepOver,
                miStepOut,
                miRunToCursor,
                miEvaluate
            });

            Name = "miDebug";
            Size = new System.Drawing.Size(54, 20);
            Text = "Debug";

            miCompile.ImageTransparentColor = System.Drawing.Color.Black;
            miCompile.Name = "miCompile";
            miCompile.ShortcutKeys = Keys.F6;
            miCompile.Size = new System.Drawing.Size(277, 22);
            miCompile.Text = StringConsts.DebuggerCompile;
            miCompile.Click += new EventHandler(CompileMenuItem_Click);

            ////
            // miStartDebug
            // 
            miStartDebug.ImageTransparentColor = System.Drawing.Color.Black;
            miStartDebug.Name = "miStartDebug";
            miStartDebug.ShortcutKeys = Keys.F5;            
            miStartDebug.Size = new System.Drawing.Size(277, 22);
            miStartDebug.Text = StringConsts.DebuggerStart;
            miStartDebug.Click += new EventHandler(StartDebugMenuItem_Click);
            //
            // miStartWithoutDebug
            // 
            miStartWithoutDebug.ImageTransparentColor = System.Drawing.Color.Black;
            miStartWithoutDebug.Name = "miStartWithoutDebug";
            miStartWithoutDebug.ShortcutKeys = Keys.Control | Keys.F5;            
            miStartWithoutDebug.Size = new System.Drawing.Size(277, 22);
            miStartWithoutDebug.Text = StringConsts.StartWithoutDebugging;
            miStartWithoutDebug.Click += new EventHandler(StartWithoutDebugMenuItem_Click);
            ////
            // miStopDebug
            //             
            miStopDebug.Name = "miStopDebug";
            miStopDebug.ShortcutKeys = Keys.Shift | Keys.F5;            
            miStopDebug.Size = new System.Drawing.Size(277, 22);
            miStopDebug.Text = StringConsts.DebuggerStop;
            miStopDebug.Click += new EventHandler(StopDebugMenuItem_Click);
            //
            // miDebugBreak
            // 
            miDebugBreak.Name = "miDebugBreak";            
            miDebugBreak.Size = new System.Drawing.Size(277, 22);
            miDebugBreak.Text = StringConsts.DebuggerBreak;
            miDebugBreak.Click += new EventHandler(DebugBreakMenuItem_Click);
            // 
            // miStepInto
            // 
            miStepInto.Name = "miStepInto";
            miStepInto.ShortcutKeys = Keys.F11;
            miStepInto.Size = new System.Drawing.Size(277, 22);
            miStepInto.Text = StringConsts.DebuggerStepInto;
            miStepInto.Click += new EventHandler(StepIntoMenuItem_Click);            
            // 
            // miStepOver
            // 
            miStepOver.Name = "miStepOver";
            miStepOver.ShortcutKeys = Keys.F10;
            miStepOver.Size = new System.Drawing.Size(277, 22);
            miStepOver.Text = StringConsts.DebuggerStepOver;
            miStepOver.Click += new EventHandler(StepOverMenuItem_Click);            
            //
            // miStepOut
            // 
            miStepOut.Name = "miStepOut";
            miStepOut.ShortcutKeys = Keys.Shift | Keys.F11;
            miStepOut.Size = new System.Drawing.Size(277, 22);
            miStepOut.Text = StringConsts.DebuggerStepOut;
            miStepOut.Click += new EventHandler(StepOutMenuItem_Click);
            // 
            // miEvaluate
            // 
            miEvaluate.Name = "miEvaluate";
            miEvaluate.ShortcutKeys = Keys.Shift | Keys.F9;            
            miEvaluate.Size = new System.Drawing.Size(277, 22);
            miEvaluate.Text = StringConsts.DebuggerEvaluate;
            miEvaluate.Click += new EventHandler(EvaluateExpressionMenuItem_Click);
            // 
            // miRunToCursor
            // 
            miRunToCursor.Name = "miRunToCursor";
            miRunToCursor.ShortcutKeys = Keys.Control | Keys.F10;            
            miRunToCursor.Size = new System.Drawing.Size(277, 22);
            miRunToCursor.Text = StringConsts.RunToCursor;
            miRunToCursor.Click += new EventHandler(RunToCursorMenuItem_Click);

            InitImages();
        }

        void InitImages()
        {
            miCompile.Image = LoadImage("Compile", ImagesResourceNameSuffix);
            miStepInto.Image = LoadImage("StepIn", ImagesResourceNameSuffix);
            miStepOver.Image = LoadImage("StepOver", ImagesResourceNameSuffix);
            miStepOut.Image = LoadImage("StepOut", ImagesResourceNameSuffix);
            miDebugBreak.Image = LoadImage("Break", ImagesResourceNameSuffix);
            miStartDebug.Image = LoadImage("StartDebug", ImagesResourceNameSuffix);
            miStartWithoutDebug.Image = LoadImage("StartWithoutDebug", ImagesResourceNameSuffix);
            miStopDebug.Image = LoadImage("StopDebug", ImagesResourceNameSuffix);
            miEvaluate.Image = LoadImage("Evaluate", ImagesResourceNameSuffix);
        }

        /// <summary>
        /// DebuggerPreStartup is always raised first. The listener's PreStartup can then handle the
        /// step; otherwise the default PreStartup runs.
        /// </summary>
        void InvokePreStartup()
        {
            DebuggerPreStartup?.Invoke(this, EventArgs.Empty);

            if(CommandsListener == null || !CommandsListener.PreStartup())
            {
                defaultCommands.PreStartup();
            }
        }

        /// <summary>
        /// Runs the action on the thread that owns the parent ToolStrip's handle, through
        /// Control.Invoke. When the menu has no parent yet, or the handle is not created, the
        /// action is dropped rather than queued, and the items keep their states until the next
        /// refresh.
        /// </summary>
        void Invoke(Action action)
        {
            ToolStrip owner = GetCurrentParent();

            if(owner == null || !owner.IsHandleCreated)
                return;

            owner.Invoke(action);
        }
        
        void UpdateDebugButtons()
        {
            Invoke(() =>
                {
                    // A null debugger counts as state None, but the Debugger != null checks below
                    // still keep most items disabled.
                    DebuggerState state = Debugger != null ? Debugger.State : DebuggerState.None;

                    miCompile.Enabled = Debugger != null && state == DebuggerState.None;

                    // Example: with a debugger in Break, Start is enabled and reads Continue.
                    // Stop, Step Into, Step Over, Step Out, Evaluate and Run To Cursor are
                    // enabled, while Compile, Start Without Debugging and Break are disabled.
                    miStartDebug.Enabled = (Debugger != null && (state == DebuggerState.None|| state == DebuggerState.Break));
                    miStartWithoutDebug.Enabled = (Debugger != null && state == DebuggerState.None);

                    miStartDebug.Text = state == DebuggerState.None ? StringConsts.DebuggerStart : StringConsts.DebuggerContinue;
                    miStopDebug.Enabled = state != DebuggerState.None;

                    // Stop stays disabled in state None and also while the state is Stopping.
                    miStopDebug.Enabled = (state != DebuggerState.None && state != DebuggerState.Stopping);
               
                    // Break is offered only while the state is Running.
                    miDebugBreak.Enabled = (state == DebuggerState.Running);

                    // When the debugger reports BreakOnStart, Step Into and Step Over are also
                    // enabled in state None, which lets a step begin a session.
                    bool breakCapability = (Debugger != null && ((Debugger.Capabilities & DebuggerCapabilities.BreakOnStart) != 0));

                    miStepOver.Enabled = miStepInto.Enabled = (Debugger != null && (state == DebuggerState.Break ||
                        (state == DebuggerState.None && breakCapability)));
                    miEvaluate.Enabled = state == DebuggerState.Break;
                    miStepOut.Enabled = state == DebuggerState.Break;
                    miRunToCursor.Enabled = (Debugger != null && ((state == DebuggerState.None || state == DebuggerState.Break)));
                });
        }

        /// <summary>
        /// Each visibility is a bit test. For example, flags that contain Start and Stop but not
        /// Compile show those two items and hide Compile.
        /// </summary>
        void UpdateDebugButtonsVisibility()
        {
            miStartDebug.Visible = (allowedDebuggerCommands & AllowedDebuggerCommands.Start) != 0;
            miStartWithoutDebug.Visible = (allowedDebuggerCommands & AllowedDebuggerCommands.StartWithoutDebug) != 0;
            miStopDebug.Visible = (allowedDebuggerCommands & AllowedDebuggerCommands.Stop) != 0;
            miDebugBreak.Visible = (allowedDebuggerCommands & AllowedDebuggerCommands.Break) != 0;
            miCompile.Visible = (allowedDebuggerCommands & AllowedDebuggerCommands.Compile) != 0;

            miStepInto.Visible = (allowedDebuggerCommands & AllowedDebuggerCommands.StepInto) != 0;
            miStepOver.Visible = (allowedDebuggerCommands & AllowedDebuggerCommands.StepOver) != 0;
            miStepOut.Visible = (allowedDebuggerCommands & AllowedDebuggerCommands.StepOut) != 0;
            miEvaluate.Visible = (allowedDebuggerCommands & AllowedDebuggerCommands.EvaluateExpression) != 0;
            miRunToCursor.Visible  = (allowedDebuggerCommands & AllowedDebuggerCommands.RunToCursor) != 0;
        }
       
        /// <summary>
        /// All click handlers share this pattern. A CommandsListener that returns true has handled
        /// the command, and the default is skipped; a false result or a missing listener falls
        /// through to defaultCommands.
        /// </summary>
        void CompileMenuItem_Click(object sender, EventArgs e)
        {
            if(CommandsListener != null && CommandsListener.Compile())
                return;

            defaultCommands.Compile();
        }

        void StartDebugMenuItem_Click(object sender, EventArgs e)
        {            
            // Once the debugger is started, the Start item acts as Continue.
            if(Debugger != null && Debugger.IsStarted)
            {
                if(CommandsListener != null && CommandsListener.Continue())
                    return;

                defaultCommands.Continue();
            }
            else if(Debugger != null && Debugger.State == DebuggerState.Startup)
            {
                // A click while the debugger is in Startup does nothing, so Start cannot be issued
                // a second time during startup.
                return;    
            }
            else
            {
                // Pre-startup runs before Start, whether the listener or the default then handles
                // Start.
                InvokePreStartup();

                if(CommandsListener != null && CommandsListener.Start())
                    return;

                defaultCommands.Start();
            }
        }

        void StartWithoutDebugMenuItem_Click(object sender, EventArgs e)
        {
            // Uses the same Startup guard as Start. There is no Continue branch here, because
            // UpdateDebugButtons enables this item only in state None.
            if(Debugger != null && Debugger.State == DebuggerState.Startup)
            {
                return;
            }

            InvokePreStartup();

            if(CommandsListener != null && CommandsListener.StartWithoutDebug())
                return;

            defaultCommands.StartWithoutDebug();
        }

        private void StopDebugMenuItem_Click(object sender, EventArgs e)
        {
            if(CommandsListener != null && CommandsListener.Stop())
                return;

            defaultCommands.Stop();
        }

        private void DebugBreakMenuItem_Click(object sender, EventArgs e)
        {
            if(CommandsListener != null && CommandsListener.Break())
                return;

            defaultCommands.Break();
        }

        private void StepIntoMenuItem_Click(object sender, EventArgs e)
        {
            // A step can begin a session, so pre-startup runs first when the debugger is not
            // started; a null debugger also counts as not started.
            if (Debugger == null || !Debugger.IsStarted)
            {
                InvokePreStartup();
            }

            if(CommandsListener != null && CommandsListener.StepInto())
                return;

            defaultCommands.StepInto();
        }

        private void StepOutMenuItem_Click(object sender, EventArgs e)
        {
            if(CommandsListener != null && CommandsListener.StepOut())
                return;

            defaultCommands.StepOut();
        }

        private void StepOverMenuItem_Click(object sender, EventArgs e)
        {
            // Follows the same pre-startup rule as Step Into.
            if (Debugger == null || !Debugger.IsStarted)
            {
                InvokePreStartup();
            }

            if(CommandsListener != null && CommandsListener.StepOver())
                return;

            defaultCommands.StepOver();
        }

        private void EvaluateExpressionMenuItem_Click(object sender, EventArgs e)
        {
            if(CommandsListener != null && CommandsListener.EvaluateExpression())
                return;

            defaultCommands.EvaluateExpression();
        }

        private void RunToCursorMenuItem_Click(object sender, EventArgs e)
        {
            if(CommandsListener != null && CommandsListener.RunToCursor())
                return;

            defaultCommands.RunToCursor();
        }

        /// <summary>
        /// Restores every caption from StringConsts. The Start item reads Start again until the
        /// next UpdateDebugButtons sets Continue for a state other than None.
        /// </summary>
        void LoadFromResource()
        {
            miCompile.Text = StringConsts.DebuggerCompile;
            miStartDebug.Text = StringConsts.DebuggerStart;
            miStartWithoutDebug.Text = StringConsts.StartWithoutDebugging;
            miStopDebug.Text = StringConsts.DebuggerStop;
            miStepInto.Text = StringConsts.DebuggerStepInto;
            miStepOver.Text = StringConsts.DebuggerStepOver;
            miStepOut.Text = StringConsts.DebuggerStepOut;
            miEvaluate.Text = StringConsts.DebuggerEvaluate;
            miRunToCursor.Text = StringConsts.RunToCursor;
            miDebugBreak.Text = StringConsts.DebuggerBreak;
        }

        /// <summary>
        /// Updates shortcuts for the specified menu item.
        /// </summary>
        /// <param name="name">Debugger command name defined in the StringConsts class under the Debuger category.
        /// </param>
        /// <param name="keys">New keys for the specified debugger command.</param>
        public void UpdateShortcut(string name, Keys keys)
        {
            // The name is compared against captions, so after Localize the localized caption must
            // be passed. A name that matches no item is silently ignored.
            ToolStripMenuItem mi = FindMenuItem(name);

            if (mi != null)
                mi.ShortcutKeys = keys;
        }

        /// <summary>
        /// Localizes menu item captions using current localization environment.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Gets or sets the suffix appended to the names of the menu item image resources.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ImagesResourceNameSuffix
        {
            get
            {
                return imagesResourceNameSuffix;
            }

            set
            {
                // Images reload only when the suffix changes, because InitImages reads every image
                // resource again.
                if (imagesResourceNameSuffix == value)
                    return;

                imagesResourceNameSuffix = value;

                InitImages();
            }
        }

        /// <summary>
        /// Overrides that still call the base keep item visibility in step with the flags.
        /// </summary>
        protected virtual void OnAllowedDebuggerCommandsChanged()
        {
            UpdateDebugButtonsVisibility();
        }
    }
}

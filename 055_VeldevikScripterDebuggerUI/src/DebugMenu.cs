/*
 * Puts a Debug drop-down on a Windows Forms menu that sends compile, start or continue, stop,
 * break, step and evaluate commands to an attached debugger. Each click first offers the command
 * to an optional host listener, and the default command set bound to the same debugger runs only
 * when the listener returns false. The enabled state of the items and the Start/Continue label are
 * recomputed from the debugger's State whenever the drop-down opens or the debugger raises
 * StateChanged. That update runs on the thread of the owning tool strip. Starting, or stepping
 * while not started, runs a pre-startup stage first.
 */
using Veldevik.Common;
using Veldevik.Scripter.Debugger.UI.Evaluation.CodeCompletion;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Scripter.Debugger.UI
{
    public class DebugMenu : ToolStripMenuItem
    {
        private IScriptDebuggerBase debugger;
        /// <summary>
        /// Fallback command set. It starts bound to null so clicks have a target before a debugger
        /// is attached, and it is rebuilt whenever Debugger changes.
        /// </summary>
        private IDebuggerUICommands defaultCommands;
        private ToolStripMenuItem miStartDebug;
        private ToolStripMenuItem miCompile;
        private ToolStripMenuItem miStopDebug;
        private ToolStripMenuItem miDebugBreak;
        private ToolStripMenuItem miStepInto;
        private ToolStripMenuItem miStepOver;
        private ToolStripMenuItem miEvaluate;

        public DebugMenu()
        {
            this.InitializeComponent();
            this.defaultCommands = new DefaultDebuggerUICommands(null);
            this.DropDownOpening += this.DebugMenu_DropDownOpening;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get
            {
                return this.debugger;
            }

            set
            {
                // Swapping debuggers moves the StateChanged subscription from the old instance to
                // the new one, so the menu stops reacting to a debugger it no longer shows. It
                // then rebuilds the fallback commands and refreshes the items. Assigning the same
                // instance again does nothing.
                if (this.debugger != value)
                {
                    if (this.debugger != null)
                        this.debugger.StateChanged -= this.Debugger_StateChanged;
                    this.debugger = value;
                    if (this.debugger != null)
                        this.debugger.StateChanged += this.Debugger_StateChanged;

                    this.defaultCommands = new DefaultDebuggerUICommands(this.debugger);

                    UpdateDebugButtons();
                }
            }
        }

        /// <summary>
        /// Optional host hook. Each of its methods returns true when the host handled the command,
        /// which suppresses the matching default command.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDebuggerUICommands CommandsListener { get; set; }

        public event EventHandler DebuggerPreStartup;

        public void Localize()
        {
            this.LoadFromResource();
        }

        /// <summary>
        /// Looks the item up by its displayed Text, not its Name, so after Localize the caller must
        /// pass the localized caption. An unmatched name changes nothing.
        /// </summary>
        public void UpdateShortcut(string name, Keys keys)
        {
            ToolStripMenuItem item = FindMenuItem(name);
            if (item != null)
                item.ShortcutKeys = keys;
        }

        /// <summary>
        /// Builds two loaders, one for the embedded PNG named after imageName and one for its
        /// _HighDpi variant, and returns the Image that DisplayScaledImage produces from them. For
        /// example, Compile resolves to Veldevik.Scripter.Debugger.UI.Resources.Compile.png.
        /// </summary>
        private static Image LoadImage(string imageName)
        {
            Func<string, Image> getImage = (name) =>
            Image.FromStream(typeof(DebugMenu).Assembly.GetManifestResourceStream(
                string.Format("Veldevik.Scripter.Debugger.UI.Resources.{0}.png", name)));

            return new DisplayScaledImage(() => getImage(imageName), () => getImage(imageName + "_HighDpi")).Image;
        }

        private ToolStripMenuItem FindMenuItem(string name)
        {
            foreach (ToolStripMenuItem item in this.DropDownItems)
            {
                if (string.Compare(item.Text, name) == 0)
                    return item;
            }
            return null;
        }

        private void DebugMenu_DropDownOpening(object sender, EventArgs e)
        {
            UpdateDebugButtons();
        }

        private void Debugger_StateChanged(object sender, DebuggerStateChangedEventArgs e)
        {
            UpdateDebugButtons();
        }

        private void InitializeComponent()
        {
            this.miCompile = new System.Windows.Forms.ToolStripMenuItem();
            this.miStartDebug = new System.Windows.Forms.ToolStripMenuItem();
            this.miStopDebug = new System.Windows.Forms.ToolStripMenuItem();
            this.miDebugBreak = new System.Windows.Forms.ToolStripMenuItem();
            this.miStepInto = new System.Windows.Forms.ToolStripMenuItem();
            this.miStepOver = new System.Windows.Forms.ToolStripMenuItem();
            this.miEvaluate = new System.Windows.Forms.ToolStripMenuItem();
            // 
            // DebugMenu
            // 
            this.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miCompile,
            this.miStartDebug,
            this.miStopDebug,
            this.miDebugBreak,
            this.miStepInto,
            this.miStepOver,
            this.miEvaluate});
            this.Name = "miDebug";
            this.Size = new System.Drawing.Size(54, 20);
            this.Text = "Debug";
            // 
            // miCompile
            // 
            this.miCompile.ImageTransparentColor = System.Drawing.Color.Black;
            this.miCompile.Name = "miCompile";
            this.miCompile.ShortcutKeys = System.Windows.Forms.Keys.F6;
            this.miCompile.Size = new System.Drawing.Size(277, 22);
            this.miCompile.Text = StringConsts.DebuggerCompile;
            this.miCompile.Click += new System.EventHandler(this.CompileMenuItem_Click);
            // 
            // miStartDebug
            // 
            this.miStartDebug.ImageTransparentColor = System.Drawing.Color.Black;
            this.miStartDebug.Name = "miStartDebug";
            this.miStartDebug.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.miStartDebug.Size = new System.Drawing.Size(277, 22);
            this.miStartDebug.Text = StringConsts.DebuggerStart;
            this.miStartDebug.Click += new System.EventHandler(this.StartDebugMenuItem_Click);
            // 
            // miStopDebug
            // 
            this.miStopDebug.Name = "miStopDebug";
            this.miStopDebug.ShortcutKeys = (System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F5 | System.Windows.Forms.Keys.Shift));
            this.miStopDebug.Size = new System.Drawing.Size(277, 22);
            this.miStopDebug.Text = StringConsts.DebuggerStop;
            this.miStopDebug.Click += new System.EventHandler(this.StopDebugMenuItem_Click);
            // 
            // miDebugBreak
            // 
            this.miDebugBreak.Name = "miDebugBreak";
            this.miDebugBreak.Size = new System.Drawing.Size(277, 22);
            this.miDebugBreak.Text = StringConsts.DebuggerBreak;
            this.miDebugBreak.Click += new System.EventHandler(this.DebugBreakMenuItem_Click);
            // 
            // miStepInto
            // 
            this.miStepInto.Name = "miStepInto";
            this.miStepInto.ShortcutKeys = System.Windows.Forms.Keys.F11;
            this.miStepInto.Size = new System.Drawing.Size(277, 22);
            this.miStepInto.Text = StringConsts.DebuggerStepInto;
            this.miStepInto.Click += new System.EventHandler(this.StepIntoMenuItem_Click);
            // 
            // miStepOver
            // 
            this.miStepOver.Name = "miStepOver";
            this.miStepOver.ShortcutKeys = System.Windows.Forms.Keys.F10;
            this.miStepOver.Size = new System.Drawing.Size(277, 22);
            this.miStepOver.Text = StringConsts.DebuggerStepOver;
            this.miStepOver.Click += new System.EventHandler(this.StepOverMenuItem_Click);
            // 
            // miEvaluate
            // 
            this.miEvaluate.Name = "miEvaluate";
            this.miEvaluate.ShortcutKeys = Keys.Control | Keys.Alt | Keys.Q;
            this.miEvaluate.Size = new System.Drawing.Size(277, 22);
            this.miEvaluate.Text = StringConsts.DebuggerEvaluate;
            this.miEvaluate.Click += new System.EventHandler(this.EvaluateExpressionMenuItem_Click);

            InitImages();
        }

        private void InitImages()
        {
            this.miCompile.Image = LoadImage("Compile");
            this.miStepInto.Image = LoadImage("StepIn");
            this.miStepOver.Image = LoadImage("StepOver");
            this.miDebugBreak.Image = LoadImage("Break");
            this.miStartDebug.Image = LoadImage("StartDebug");
            this.miStopDebug.Image = LoadImage("StopDebug");
            this.miEvaluate.Image = LoadImage("Evaluate");
        }

        /// <summary>
        /// The event always fires first. The listener may then claim the step, and only if it
        /// declines does the default PreStartup run.
        /// </summary>
        private void InvokePreStartup()
        {
            if (this.DebuggerPreStartup != null)
                this.DebuggerPreStartup(this, EventArgs.Empty);

            if (this.CommandsListener != null)
            {
                if (this.CommandsListener.PreStartup())
                    return;
            }

            this.defaultCommands.PreStartup();
        }

        /// <summary>
        /// Runs action synchronously on the parent tool strip's thread. While the menu has no
        /// parent, or that parent has no window handle, the action is skipped, so items are
        /// refreshed only once the menu sits in a created control.
        /// </summary>
        private void Invoke(Action action)
        {
            var target = this.GetCurrentParent();
            if (target == null || !target.IsHandleCreated)
                return;

            target.Invoke(action);
        }

        /// <summary>
        /// Worked states: with Stop, Start (labelled Start) and both steps are on, while Stop,
        /// Break and Evaluate are off. With Breakpoint, Start reads Continue and all but Break are
        /// on. With Running, only Stop and Break are on. Compile is never toggled here.
        /// </summary>
        private void UpdateDebugButtons()
        {
            this.Invoke(() =>
            {
                // Without a debugger the whole drop-down is disabled, and the items keep their
                // last state.
                this.Enabled = this.Debugger != null;
                if (this.Debugger == null)
                    return;

                var state = this.Debugger.State;
                miStartDebug.Enabled = state == DebuggerState.Breakpoint || state == DebuggerState.Stop;
                miStartDebug.Text = state == DebuggerState.Stop ? StringConsts.DebuggerStart : StringConsts.DebuggerContinue;

                this.miStopDebug.Enabled = state != DebuggerState.Stop;

                this.miDebugBreak.Enabled = state == DebuggerState.Running;

                this.miStepOver.Enabled = this.miStepInto.Enabled = state == DebuggerState.Breakpoint || state == DebuggerState.Stop;
                miEvaluate.Enabled = state == DebuggerState.Breakpoint;
            });
        }

        private void CompileMenuItem_Click(object sender, EventArgs e)
        {
            if (this.CommandsListener != null)
            {
                if (this.CommandsListener.Compile())
                    return;
            }

            this.defaultCommands.Compile();
        }

        /// <summary>
        /// Three paths: a debugger that IsStarted gets Continue, and one whose State is Started but
        /// that is not yet IsStarted ignores the click. Otherwise pre-startup runs and then Start.
        /// </summary>
        private void StartDebugMenuItem_Click(object sender, EventArgs e)
        {
            if (this.Debugger != null && this.Debugger.IsStarted)
            {
                if (this.CommandsListener != null)
                {
                    if (this.CommandsListener.Continue())
                        return;
                }

                this.defaultCommands.Continue();
                return;
            }

            if (this.Debugger != null && this.Debugger.State == DebuggerState.Started)
                return;

            InvokePreStartup();

            if (this.CommandsListener != null)
            {
                if (this.CommandsListener.Start())
                    return;
            }

            this.defaultCommands.Start();
        }

        private void StopDebugMenuItem_Click(object sender, EventArgs e)
        {
            if (this.CommandsListener != null)
            {
                if (this.CommandsListener.Stop())
                    return;
            }

            this.defaultCommands.Stop();
        }

        private void DebugBreakMenuItem_Click(object sender, EventArgs e)
        {
            if (this.CommandsListener != null)
            {
                if (this.CommandsListener.Break())
                    return;
            }

            this.defaultCommands.Break();
        }

        private void StepIntoMenuItem_Click(object sender, EventArgs e)
        {
            // A step taken while not started gets the same DebuggerPreStartup event and PreStartup
            // hooks as a normal start.
            if (this.Debugger == null || !this.Debugger.IsStarted)
                this.InvokePreStartup();

            if (this.CommandsListener != null)
            {
                if (this.CommandsListener.StepInto())
                    return;
            }

            this.defaultCommands.StepInto();
        }

        private void StepOverMenuItem_Click(object sender, EventArgs e)
        {
            if (this.Debugger == null || !this.Debugger.IsStarted)
                this.InvokePreStartup();

            if (this.CommandsListener != null)
            {
                if (this.CommandsListener.StepOver())
                    return;
            }

            this.defaultCommands.StepOver();
        }

        private void EvaluateExpressionMenuItem_Click(object sender, EventArgs e)
        {
            if (this.CommandsListener != null)
            {
                if (this.CommandsListener.EvaluateExpression())
                    return;
            }

            this.defaultCommands.EvaluateExpression();
        }

        /// <summary>
        /// Start is always reset to its Start caption. UpdateDebugButtons switches it back to
        /// Continue on the next refresh if the debugger is not stopped.
        /// </summary>
        private void LoadFromResource()
        {
            miCompile.Text = StringConsts.DebuggerCompile;
            miStartDebug.Text = StringConsts.DebuggerStart;
            miStopDebug.Text = StringConsts.DebuggerStop;
            miStepInto.Text = StringConsts.DebuggerStepInto;
            miStepOver.Text = StringConsts.DebuggerStepOver;
            miEvaluate.Text = StringConsts.DebuggerEvaluate;
            miDebugBreak.Text = StringConsts.DebuggerBreak;
        }
    }
}

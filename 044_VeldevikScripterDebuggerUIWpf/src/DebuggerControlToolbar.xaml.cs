/*
 * Keeps a row of debugger buttons in step with the state of an attached script debugger and turns
 * each click into a debugger command. Assigning Debugger subscribes to its StateChanged event, and
 * every change reruns UpdateDebugButtons on the UI thread to enable or disable buttons. Each click
 * first offers the command to CommandsListener; the DefaultDebuggerUICommands built around the
 * current debugger runs it only when no listener is set or the listener returns false. Starting or
 * stepping a session that has not started first runs InvokePreStartup, which raises
 * DebuggerPreStartup and then the pre-startup command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Interaction logic for DebuggerControlToolbar.xaml
    /// </summary>
    public partial class DebuggerControlToolbar : ToolBar
    {
        /// <summary>
        /// Current debugger; while it is null the whole toolbar is disabled.
        /// </summary>
        private IScriptDebuggerBase debugger;
        /// <summary>
        /// Fallback command handler, rebuilt to wrap the current debugger on every assignment, so
        /// it is never null.
        /// </summary>
        private IDebuggerUICommands defaultCommands;

        public DebuggerControlToolbar()
        {
            this.InitializeComponent();
            this.InitImages();

            // Wraps no debugger until Debugger is assigned, and the refresh below disables the
            // toolbar because none is set yet.
            this.defaultCommands = new DefaultDebuggerUICommands(null);
            this.UpdateDebugButtons();
        }

        public event EventHandler DebuggerPreStartup;

        public IScriptDebuggerBase Debugger
        {
            get
            {
                return this.debugger;
            }
            // Assigning the same instance does nothing. Otherwise the handler is removed from the
            // old debugger before the new one is stored, so a replaced debugger no longer updates
            // these buttons, and the default commands are recreated for the new debugger before
            // the buttons are refreshed.
            set
            {
                if (this.debugger != value)
                {
                    if (this.debugger != null)
                    {
                        this.debugger.StateChanged -= this.Debugger_StateChanged;
                    }

                    this.debugger = value;
                    this.defaultCommands = new DefaultDebuggerUICommands(this.debugger);

                    if (this.debugger != null)
                        this.debugger.StateChanged += this.Debugger_StateChanged;

                    this.UpdateDebugButtons();
                }
            }
        }

        /// <summary>
        /// Optional handler consulted first for every command; a true return from one of its
        /// methods suppresses the default command.
        /// </summary>
        public IDebuggerUICommands CommandsListener { get; set; }

        /// <summary>
        /// Rewrites all tooltips from StringConsts; the start button keeps Continue while in Break.
        /// </summary>
        public void Localize()
        {
            this.LoadFromResource();
        }

        private Image LoadImage(string imageName)
        {
            var imageControl = new Image();
            imageControl.Source = ScaledImageLoader.GetImage(typeof(DebugMenu), "Veldevik.Scripter.Debugger.UI.Wpf.Resources.", imageName);
            imageControl.Style = (Style)this.FindResource("ImageStyle");

            return imageControl;
        }

        /// <summary>
        /// Derives each button's enabled state from the debugger state. In Idle, start, step into
        /// and step over are enabled; in Break, start (tooltip Continue), stop, both steps and
        /// evaluate are enabled and break is not; in Runnning only stop and break are enabled; in
        /// Compiling only stop is. Dispatcher.Invoke runs synchronously, so a StateChanged raised
        /// on another thread waits until the buttons are set.
        /// </summary>
        private void UpdateDebugButtons()
        {
            Action code = new Action(() =>
            {
                this.IsEnabled = this.Debugger != null;
                if (this.Debugger == null)
                    return;

                var state = this.Debugger.State;
                this.tsbStartDebug.IsEnabled = (state == DebuggerState.None) || (state == DebuggerState.Break);
                this.tsbStartDebug.ToolTip = state == DebuggerState.None ? StringConsts.DebuggerStart : StringConsts.DebuggerContinue;
                this.tsbStopDebug.IsEnabled = (state != DebuggerState.None);
                this.tsbBreak.IsEnabled = state == DebuggerState.Running;
                this.tsbStepOver.IsEnabled = this.tsbStepInto.IsEnabled = (state == DebuggerState.Break) || (state == DebuggerState.None);
                this.tsbEvaluateExpression.IsEnabled = state == DebuggerState.Break;
            });

            // Must work in the main thread to prevent from crash.
            this.Dispatcher.Invoke(code);
        }

        /// <summary>
        /// Subscribers of DebuggerPreStartup run before any pre-startup command, and the default
        /// pre-startup runs only when the listener is absent or returns false.
        /// </summary>
        private void InvokePreStartup()
        {
            EventHandler eh = this.DebuggerPreStartup;

            if (eh != null)
                eh(this, EventArgs.Empty);

            // default routine
            if ((this.CommandsListener == null) || !this.CommandsListener.PreStartup())
                this.defaultCommands.PreStartup();
        }

        private void Debugger_StateChanged(object sender, DebuggerStateChangedEventArgs e)
        {
            this.UpdateDebugButtons();
        }

        /// <summary>
        /// Continues a started session; otherwise a click while Compiling is ignored so the start
        /// sequence cannot run twice, and a fresh start runs the pre-startup step before Start.
        /// Debugger is dereferenced without a check, which the UI allows because UpdateDebugButtons
        /// disables the toolbar when none is set.
        /// </summary>
        private void StartDebugButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Debugger.IsStarted)
            {
                if ((this.CommandsListener != null) && this.CommandsListener.Continue())
                    return;

                this.defaultCommands.Continue();
            }
            else
            {
                if (this.Debugger.State == DebuggerState.Startup)  // prevent re-enter.
                    return;

                this.InvokePreStartup();

                if ((this.CommandsListener != null) && this.CommandsListener.Start())
                    return;

                this.defaultCommands.Start();
            }
        }

        private void StopDebugToolStripButton_Click(object sender, RoutedEventArgs e)
        {
            if ((this.CommandsListener != null) && this.CommandsListener.Stop())
                return;

            this.defaultCommands.Stop();
        }

        private void BreakToolStripButton_Click(object sender, RoutedEventArgs e)
        {
            if ((this.CommandsListener != null) && this.CommandsListener.Break())
                return;

            this.defaultCommands.Break();
        }

        /// <summary>
        /// Stepping a session that has not started runs the pre-startup step first, just as Start
        /// does.
        /// </summary>
        private void StepIntoToolStripButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.Debugger.IsStarted)
                this.InvokePreStartup();

            if ((this.CommandsListener != null) && this.CommandsListener.StepInto())
                return;

            this.defaultCommands.StepInto();
        }

        private void StepOverToolStripButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.Debugger.IsStarted)
                this.InvokePreStartup();

            if ((this.CommandsListener != null) && this.CommandsListener.StepOver())
                return;

            this.defaultCommands.StepOver();
        }

        private void EvaluateExpressionToolStripButton_Click(object sender, RoutedEventArgs e)
        {
            if ((this.CommandsListener != null) && this.CommandsListener.EvaluateExpression())
                return;

            this.defaultCommands.EvaluateExpression();
        }

        /// <summary>
        /// Buttons carry only an image; their text reaches the user through the tooltips set by
        /// Localize and UpdateDebugButtons.
        /// </summary>
        private void InitImages()
        {
            this.tsbStepInto.Content = this.LoadImage("StepIn");
            this.tsbStepOver.Content = this.LoadImage("StepOver");
            this.tsbBreak.Content = this.LoadImage("Break");
            this.tsbStartDebug.Content = this.LoadImage("StartDebug");
            this.tsbStopDebug.Content = this.LoadImage("StopDebug");
            this.tsbEvaluateExpression.Content = this.LoadImage("Evaluate");
        }

        private void LoadFromResource()
        {
            this.tsbStartDebug.ToolTip = this.Debugger == null || this.Debugger.State == DebuggerState.None ? StringConsts.DebuggerStart : StringConsts.DebuggerContinue;
            this.tsbStopDebug.ToolTip = StringConsts.DebuggerStop;
            this.tsbStepInto.ToolTip = StringConsts.DebuggerStepInto;
            this.tsbStepOver.ToolTip = StringConsts.DebuggerStepOver;
            this.tsbEvaluateExpression.ToolTip = StringConsts.DebuggerEvaluate;
            this.tsbBreak.ToolTip = StringConsts.DebuggerBreak;
        }
    }
}

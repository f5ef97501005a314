/*
 * Builds a Debug menu in code with compile, start or continue, stop, break, step into, step over
 * and evaluate entries, and can register matching keyboard commands in a host's command bindings.
 * Menu items and key commands share the same click handlers, which offer each command to
 * CommandsListener first and fall back to DefaultDebuggerUICommands wrapping the current debugger.
 * Item enabled states follow the debugger state and are refreshed when the debugger raises
 * StateChanged or when the submenu opens. Starting or stepping a session that has not started
 * first runs InvokePreStartup, which raises DebuggerPreStartup and then the pre-startup command.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Veldevik.Common;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public class DebugMenu : MenuItem
    {
        /// <summary>
        /// Item fields are assigned only in InitializeComponent, which the constructor calls first,
        /// so they are set before any other member runs.
        /// </summary>
        public MenuItem StartDebugMenuItem;
        public MenuItem CompileMenuItem;
        public MenuItem StopDebugMenuItem;
        public MenuItem DebugBreakMenuItem;
        public MenuItem StepIntoMenuItem;
        public MenuItem StepOverMenuIem;
        public MenuItem EvaluateMenuItem;
        private IScriptDebuggerBase debugger;
        /// <summary>
        /// Rebuilt to wrap the current debugger on every assignment; never null.
        /// </summary>
        private IDebuggerUICommands defaultCommands;

        public DebugMenu()
        {
            this.InitializeComponent();

            // Wraps no debugger until Debugger is assigned.
            this.defaultCommands = new DefaultDebuggerUICommands(null);

            // Opening the submenu refreshes item states, because assigning a debugger does not
            // refresh them by itself.
            this.SubmenuOpened += this.DebugMenu_SubmenuOpened;
        }

        public event EventHandler DebuggerPreStartup;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get
            {
                return this.debugger;
            }
            // Assigning the same instance is ignored; otherwise the StateChanged handler moves
            // from the old debugger to the new one and the default commands are recreated for it.
            // Item states are not refreshed here; they catch up on the next state change or
            // submenu opening.
            set
            {
                if (this.debugger != value)
                {
                    if (this.debugger != null)
                    {
                        this.debugger.StateChanged -= this.Debugger_StateChanged;
                    }

                    this.debugger = value;

                    if (this.debugger != null)
                        this.debugger.StateChanged += this.Debugger_StateChanged;

                    this.defaultCommands = new DefaultDebuggerUICommands(this.debugger);
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDebuggerUICommands CommandsListener { get; set; }

        public void Localize()
        {
            this.LoadFromResource();
        }

        /// <summary>
        /// Replaces every gesture of the first command named commandName with the single given
        /// gesture, and does nothing when no command has that name. Example: after
        /// InstallKeyboardShortcuts, passing "StepOver" and a KeyGesture for F8 makes F8 step over
        /// instead of F10.
        /// </summary>
        public void UpdateShortcut(CommandBindingCollection bindings, string commandName, KeyGesture gesture)
        {
            var command = this.FindCommand(bindings, commandName);
            if (command != null)
            {
                command.InputGestures.Clear();
                command.InputGestures.Add(gesture);
            }
        }

        /// <summary>
        /// Adds one binding per debugger command, each with a new RoutedCommand owned by DebugMenu
        /// that carries one default gesture. Executing a command calls the same handler as the menu
        /// item, with this menu as sender. A second call on the same collection adds another set of
        /// commands with the same names, and FindCommand then finds only the first.
        /// </summary>
        public void InstallKeyboardShortcuts(CommandBindingCollection bindings)
        {
            Action<string, KeyGesture, RoutedEventHandler> addCommand = (name, gesture, eventHandler) =>
            {
                bindings.Add(new CommandBinding(
                    new RoutedCommand(
                        name,
                        typeof(DebugMenu),
                        new InputGestureCollection(new[] { gesture })),
                    (o, e) => eventHandler(this, new RoutedEventArgs())));
            };

            // These command names are the ones UpdateShortcut looks up.
            addCommand("Compile", new KeyGesture(Key.F6), this.CompileMenuItem_Click);
            addCommand("StartDebug", new KeyGesture(Key.F5), this.StartDebugMenuItem_Click);
            addCommand("StopDebug", new KeyGesture(Key.F5, ModifierKeys.Shift), this.StopDebugMenuItem_Click);
            addCommand("StepInto", new KeyGesture(Key.F11), this.StepIntoMenuItem_Click);
            addCommand("StepOver", new KeyGesture(Key.F10), this.StepOverMenuItem_Click);
            addCommand("Evaluate", new KeyGesture(Key.Q, ModifierKeys.Control | ModifierKeys.Alt), this.EvaluateExpressionMenuItem_Click);
        }

        private static Image LoadImage(string imageName)
        {
            var imageControl = new Image();
            imageControl.Source = ScaledImageLoader.GetImage(typeof(DebugMenu), "Veldevik.Scripter.Debugger.UI.Wpf.Resources.", imageName);

            return imageControl;
        }

        /// <summary>
        /// Returns the first RoutedCommand whose Name matches by a case-sensitive string.Compare,
        /// skipping bindings whose command is not a RoutedCommand, or null when none matches.
        /// </summary>
        private RoutedCommand FindCommand(CommandBindingCollection bindings, string name)
        {
            foreach (CommandBinding cb in bindings)
            {
                var command = cb.Command as RoutedCommand;
                if ((command != null) && (string.Compare(command.Name, name) == 0))
                    return command;
            }

            return null;
        }

        private void InitImages()
        {
            this.CompileMenuItem.Icon = LoadImage("Compile");
            this.StepIntoMenuItem.Icon = LoadImage("StepIn");
            this.StepOverMenuIem.Icon = LoadImage("StepOver");
            this.DebugBreakMenuItem.Icon = LoadImage("Break");
            this.StartDebugMenuItem.Icon = LoadImage("StartDebug");
            this.StopDebugMenuItem.Icon = LoadImage("StopDebug");
            this.EvaluateMenuItem.Icon = LoadImage("Evaluate");
        }

        private void Debugger_StateChanged(object sender, DebuggerStateChangedEventArgs e)
        {
            this.UpdateDebugButtons();
        }

        /// <summary>
        /// Creates the items, adds them in display order and wires their click handlers. The
        /// gesture texts are labels only; the keys work only after InstallKeyboardShortcuts. Stop
        /// and Evaluate start disabled and break shows no key. Images are loaded last because
        /// InitImages needs every item to exist.
        /// </summary>
        private void InitializeComponent()
        {
            this.CompileMenuItem = new MenuItem();
            this.StartDebugMenuItem = new MenuItem();
            this.StopDebugMenuItem = new MenuItem();
            this.DebugBreakMenuItem = new MenuItem();
            this.StepIntoMenuItem = new MenuItem();
            this.StepOverMenuIem = new MenuItem();
            this.EvaluateMenuItem = new MenuItem();

            this.Items.Add(this.CompileMenuItem);
            this.Items.Add(this.StartDebugMenuItem);
            this.Items.Add(this.StopDebugMenuItem);
            this.Items.Add(this.DebugBreakMenuItem);
            this.Items.Add(this.StepIntoMenuItem);
            this.Items.Add(this.StepOverMenuIem);
            this.Items.Add(this.EvaluateMenuItem);

            this.Name = "miDebug";
            this.Header = "Debug";

            this.CompileMenuItem.Name = "miCompile";
            this.CompileMenuItem.InputGestureText = "F6";
            this.CompileMenuItem.Header = StringConsts.DebuggerCompile;
            this.CompileMenuItem.Click += this.CompileMenuItem_Click;

            this.StartDebugMenuItem.Name = "miStartDebug";
            this.StartDebugMenuItem.InputGestureText = "F5";
            this.StartDebugMenuItem.Header = StringConsts.DebuggerStart;
            this.StartDebugMenuItem.Click += this.StartDebugMenuItem_Click;

            this.StopDebugMenuItem.Name = "miStopDebug";
            this.StopDebugMenuItem.InputGestureText = "Shift+F5";
            this.StopDebugMenuItem.Header = StringConsts.DebuggerStop;
            this.StopDebugMenuItem.Click += this.StopDebugMenuItem_Click;
            this.StopDebugMenuItem.IsEnabled = false;

            this.DebugBreakMenuItem.Name = "miDebugBreak";
            this.DebugBreakMenuItem.Header = StringConsts.DebuggerBreak;
            this.DebugBreakMenuItem.Click += this.DebugBreakMenuItem_Click;

            this.StepIntoMenuItem.Name = "miStepInto";
            this.StepIntoMenuItem.InputGestureText = "F11";
            this.StepIntoMenuItem.Header = StringConsts.DebuggerStepInto;
            this.StepIntoMenuItem.Click += this.StepIntoMenuItem_Click;

            this.StepOverMenuIem.Name = "miStepOver";
            this.StepOverMenuIem.InputGestureText = "F10";
            this.StepOverMenuIem.Header = StringConsts.DebuggerStepOver;
            this.StepOverMenuIem.Click += this.StepOverMenuItem_Click;

            this.EvaluateMenuItem.Name = "miEvaluate";
            this.EvaluateMenuItem.InputGestureText = "Ctrl+Alt+Q";
            this.EvaluateMenuItem.Header = StringConsts.DebuggerEvaluate;
            this.EvaluateMenuItem.IsEnabled = false;
            this.EvaluateMenuItem.Click += this.EvaluateExpressionMenuItem_Click;

            this.InitImages();
        }

        /// <summary>
        /// Event subscribers run before any pre-startup command, and the default pre-startup runs
        /// only when the listener is absent or returns false.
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

        private void DebugMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            this.UpdateDebugButtons();
        }

        /// <summary>
        /// Uses the same rules as the toolbar: in Idle, start and both steps are enabled; in Break,
        /// everything but break is enabled; in Runnning only stop and break are. The start header
        /// reads Continue in every state but Idle, though the item is enabled only in Idle and
        /// Break. Dispatcher.Invoke makes a StateChanged from another thread wait for the update.
        /// </summary>
        private void UpdateDebugButtons()
        {
            Action code = new Action(() =>
            {
                this.IsEnabled = this.Debugger != null;
                if (this.Debugger == null)
                    return;

                var state = this.Debugger.State;
                this.StartDebugMenuItem.IsEnabled = (state == DebuggerState.None) || (state == DebuggerState.Break);
                this.StartDebugMenuItem.Header = state == DebuggerState.None ? StringConsts.DebuggerStart : StringConsts.DebuggerContinue;
                this.StopDebugMenuItem.IsEnabled = (state != DebuggerState.None);
                this.DebugBreakMenuItem.IsEnabled = state == DebuggerState.Running;
                this.StepOverMenuIem.IsEnabled = this.StepIntoMenuItem.IsEnabled = (state == DebuggerState.Break) || (state == DebuggerState.None);
                this.EvaluateMenuItem.IsEnabled = state == DebuggerState.Break;
            });

            // Must work in the main thread to prevent from crash.
            this.Dispatcher.Invoke(code);
        }

        /// <summary>
        /// Compile goes straight to the commands, with no state check and no pre-startup step.
        /// </summary>
        private void CompileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if ((this.CommandsListener != null) && this.CommandsListener.Compile())
                return;

            this.defaultCommands.Compile();
        }

        /// <summary>
        /// Continues a started session; otherwise a request while Compiling is ignored so the start
        /// sequence cannot run twice, and a fresh start runs the pre-startup step before Start.
        /// </summary>
        private void StartDebugMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.Debugger == null)
                return;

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

        private void StopDebugMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if ((this.CommandsListener != null) && this.CommandsListener.Stop())
                return;

            this.defaultCommands.Stop();
        }

        private void DebugBreakMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if ((this.CommandsListener != null) && this.CommandsListener.Break())
                return;

            this.defaultCommands.Break();
        }

        /// <summary>
        /// Stepping a session that has not started runs the pre-startup step first, just as Start
        /// does.
        /// </summary>
        private void StepIntoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.Debugger == null)
                return;

            if (!this.Debugger.IsStarted)
                this.InvokePreStartup();

            if ((this.CommandsListener != null) && this.CommandsListener.StepInto())
                return;

            this.defaultCommands.StepInto();
        }

        private void StepOverMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.Debugger == null)
                return;

            if (!this.Debugger.IsStarted)
                this.InvokePreStartup();

            if ((this.CommandsListener != null) && this.CommandsListener.StepOver())
                return;

            this.defaultCommands.StepOver();
        }

        private void EvaluateExpressionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if ((this.CommandsListener != null) && this.CommandsListener.EvaluateExpression())
                return;

            this.defaultCommands.EvaluateExpression();
        }

        /// <summary>
        /// Resets the start header to the start text whatever the state; UpdateDebugButtons sets it
        /// again on the next refresh.
        /// </summary>
        private void LoadFromResource()
        {
            this.CompileMenuItem.Header = StringConsts.DebuggerCompile;
            this.StartDebugMenuItem.Header = StringConsts.DebuggerStart;
            this.StopDebugMenuItem.Header = StringConsts.DebuggerStop;
            this.StepIntoMenuItem.Header = StringConsts.DebuggerStepInto;
            this.StepOverMenuIem.Header = StringConsts.DebuggerStepOver;
            this.EvaluateMenuItem.Header = StringConsts.DebuggerEvaluate;
            this.DebugBreakMenuItem.Header = StringConsts.DebuggerBreak;
        }
    }
}

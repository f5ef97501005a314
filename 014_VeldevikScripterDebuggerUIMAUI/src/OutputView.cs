using System;
using System.ComponentModel;
using System.Linq;

using Veldevik.Common;
using Veldevik.Maui;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using static Veldevik.Scripter.Debugger.UI.MitaVo.OutputPanel;

using Microsoft.Maui;
using Microsoft.Maui.Controls;

using Clipboard = MitaVo.Clipboard;
using Console = System.Console;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>
    /// Represents output panel. Used to display debug messages.
    /// </summary>
    public class OutputView : ContentView, IDebuggerOutputPanel
    {
        /// <summary>
        /// Console writer instance.
        /// </summary>
        private readonly ConsoleWriter consoleOut;

        /// <summary>
        /// Outer tool bar instance.
        /// </summary>
        private readonly SimpleToolBarView toolBar;

        /// <summary>
        /// Output textbox controller instance.
        /// </summary>
        private readonly OutputTextBoxController controller;

        /// <summary>
        /// Debug messages (show) outer tool bar instance.
        /// </summary>
        private readonly SimpleToolBarView.IToolBarItem debuggerButton;

        /// <summary>
        /// General messages (show) outer tool bar instance.
        /// </summary>
        private readonly SimpleToolBarView.IToolBarItem generalButton;

        /// <summary>
        /// ListBox (message) control.
        /// </summary>
        private readonly BaseLogView outputListBox;

        /// <summary>
        /// ListBox (message) adapter instance.
        /// </summary>
        private readonly BaseLogViewAdapter adapter;

        /// <summary>
        /// Kept as a field so AddContextMenuAction can append items after construction.
        /// </summary>
        private readonly MenuFlyout menuFlyout;

        /// <summary>
        /// Script debugger instance.
        /// </summary>
        private IScriptDebuggerBase? debugger;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputView"/> class.
        /// </summary>
        public OutputView()
        {
            toolBar = new SimpleToolBarView();
            // The log view is created first because the adapter and controller are built around
            // it.
            outputListBox = BaseLogView.CreateDefaultLogView();
            adapter = new BaseLogViewAdapter(outputListBox);
            controller = new OutputTextBoxController(adapter);
            debuggerButton = toolBar.AddStickyButton(StringConsts.DebugCaption);
            generalButton = toolBar.AddStickyButton(StringConsts.GeneralCaption);

            // The toggle handlers are attached only after both buttons exist.
            debuggerButton.ClickedAction = DebugButtonClick;
            generalButton.ClickedAction = GeneralButtonClick;

            menuFlyout = new MenuFlyout()
            {
                new MenuFlyoutItem()
                {
                    Text = "Copy",
                    Command = new Command(() => CopyCommand()),
                },

                new MenuFlyoutItem()
                {
                    Text = "Clear All",
                    Command = new Command(() => Clear()),
                },
            };

            // The flyout is attached to the list itself, so Copy works on the list's selected
            // text.
            FlyoutBase.SetContextFlyout(outputListBox, menuFlyout);
            // Ties the list to the application log, so entries that do not come through this
            // view's controller can also appear.
            outputListBox.BindApplicationLog();

            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star),
                },
                Children =
                {
                    toolBar,
                    outputListBox,
                },
            };
            Grid.SetRow(outputListBox, 1);

            Content = grid;

            // The writer's event is subscribed before Console.SetOut, so no console output written
            // after the redirect is missed.
            consoleOut = new();
            consoleOut.WriteEvent += Debugger_ConsoleMessageReceived;
            // Redirects process-wide console output into this panel; constructing a second
            // OutputView redirects it again to the newer instance.
            Console.SetOut(consoleOut);
        }

        /// <inheritdoc cref="IDebuggerOutputPanel.Debugger"/>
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
                // The handler is moved from the old debugger to the new one, so a replaced
                // debugger no longer writes to this panel and assigning the same debugger twice
                // adds no second subscription.
                if (debugger != value)
                {
                    if (debugger != null)
                    {
                        debugger.LogMessageReceived -= Debugger_LogMessageReceived;
                    }

                    debugger = value;

                    if (debugger != null)
                    {
                        debugger.LogMessageReceived += Debugger_LogMessageReceived;
                    }
                }
            }
        }

        /// <summary>
        /// Gets selected message.
        /// </summary>
        [Browsable(false)]
        public string SelectedMessage => adapter.SelectedText;

        /// <inheritdoc/>
        public virtual void Clear()
        {
            controller.Clear();
        }

        /// <inheritdoc/>
        public virtual void WriteLineAndWait(string text, OutputMessageKind kind = OutputMessageKind.Debug)
        {
            controller.WriteLineAndWait(text, kind);
        }

        /// <inheritdoc/>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Adds action to the of context menu.
        /// </summary>
        /// <param name="title">Title of item in context menu.</param>
        /// <param name="action">Instance of <see cref="Action"/> class.</param>
        public virtual void AddContextMenuAction(string title, Action action)
        {
            menuFlyout.Add(new MenuFlyoutItem()
            {
                Text = title,
                Command = new Command(() => action()),
            });
        }

        /// <summary>
        /// Occurs when debugger send log message.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event data.</param>
        private void Debugger_LogMessageReceived(object? sender, LogMessageReceivedEventArgs e)
        {
            // Debugger log messages are always written as Debug kind, so hiding debug messages
            // also hides them.
            controller.Write(e.Message, OutputMessageKind.Debug);
        }

        private void Debugger_ConsoleMessageReceived(object? sender, ConsoleWriterEventArgs e)
        {
            // Console output is also written as Debug kind, not General.
            controller.Write(e.Value, OutputMessageKind.Debug);
        }

        /// <summary>
        /// Occurs when debug messages button pressed.
        /// </summary>
        private void DebugButtonClick()
        {
            // The sticky state is set from the controller's new value, so the button stays in step
            // with the filter even if the two disagreed before.
            controller.ShowDebugMessages = !controller.ShowDebugMessages;
            debuggerButton.IsSticky = controller.ShowDebugMessages;
        }

        /// <summary>
        /// Occurs when general messages button pressed.
        /// </summary>
        private void GeneralButtonClick()
        {
            controller.ShowGeneralMessages = !controller.ShowGeneralMessages;
            generalButton.IsSticky = controller.ShowGeneralMessages;
        }

        /// <summary>
        /// Occurs when copy items of the context menu.
        /// </summary>
        private void CopyCommand()
        {
            string text = SelectedMessage;
            // Does nothing when no message is selected, leaving the clipboard unchanged.
            if (!string.IsNullOrEmpty(text))
            {
                Clipboard.SetText(text);
            }
        }

        /// <summary>
        /// Loads captions from <see cref="StringConsts"/>,
        /// updates UI.
        /// </summary>
        private void LoadFromResource()
        {
            // Captions are read again from StringConsts, so a call to Localize after a culture
            // change updates both toggle buttons.
            debuggerButton.Text = StringConsts.DebugCaption;
            generalButton.Text = StringConsts.GeneralCaption;
        }
    }
}

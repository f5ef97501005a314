/*
 * Shows a call stack by hosting the tree view of an inner call stack panel as this view's content.
 * It adds a context menu whose items call the panel's commands or toggle its display flags.
 * Events, the debugger, the selected frame and the frames all pass straight through to that panel,
 * so the view keeps no state of its own.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;

using Veldevik.Common;
using Veldevik.Drawing;
using MitaVo;
using MitaVo.Mobile;
using Command = Microsoft.Maui.Controls.Command;

using Microsoft.Maui.Controls;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>
    /// Contains stack call information.
    /// </summary>
    public class CallStackView : DebuggerContentView
    {
        /// <summary>
        /// Created once in the constructor and used by every member; the view keeps no other state.
        /// </summary>
        private readonly MitaVo.CallStackPanel panel;

        /// <summary>
        /// Initializes a new instance of the <see cref="CallStackView"/> class.
        /// </summary>
        public CallStackView()
            : base()
        {
            panel = new();
            // Detaches the tree view from the panel that created it so it can be assigned as this
            // view's content on the next line.
            panel.ResultsTreeView.Parent = null!;
            Control = panel.ResultsTreeView;
            // Each menu item only forwards to the panel, so the actions work on whatever frames
            // and debugger the panel holds when clicked.
            var menu = new MenuFlyout();
            menu.Add(new MenuFlyoutItem()
            {
                Text = "Copy",
                Command = new Command(() => panel.RunCopyCommand()),
            });
            menu.Add(new MenuFlyoutItem()
            {
                Text = "Switch To Frame",
                Command = new Command(() => panel.RunSwitchToFrameCommand()),
            });
            menu.Add(new MenuFlyoutItem()
            {
                Text = "Go To Source Code",
                Command = new Command(() => panel.RunGoToSourceCodeCommand()),
            });

            menu.Add(new MenuFlyoutSeparator());

            // Each click flips the flag, so clicking twice restores it; the item text stays the
            // same whichever way the flag is set.
            menu.Add(new MenuFlyoutItem()
            {
                Text = "Show Parameter Types",
                Command = new Command(() => panel.IsParameterTypeVisible
                    = !panel.IsParameterTypeVisible),
            });

            menu.Add(new MenuFlyoutItem()
            {
                Text = "Show Parameter Names",
                Command = new Command(() => panel.IsParameterNameVisible
                    = !panel.IsParameterNameVisible)
            });

            menu.Add(new MenuFlyoutItem()
            {
                Text = "Show Line Numbers",
                Command = new Command(() => panel.IsLineNumberVisible
                    = !panel.IsLineNumberVisible)
            });
            // Attaching the menu to the whole view makes it open anywhere over the tree view, not
            // only over a row.
            FlyoutBase.SetContextFlyout(this, menu);
        }

        /// <summary>
        /// Occurs when user clicks on the hyperlink.
        /// </summary>
        public event EventHandler<MitaVo.CallStackClickEventArgs>? CallStackClick
        {
            // Handlers are stored on the panel, so removing one needs the same delegate instance
            // that was added here.
            add => panel.CallStackClick += value;
            remove => panel.CallStackClick -= value;
        }

        /// <summary>
        /// Occurs when frames are changed.
        /// </summary>
        public event EventHandler? FramesChanged
        {
            add => panel.FramesChanged += value;
            remove => panel.FramesChanged -= value;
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
                return panel.Debugger;
            }

            set
            {
                // The debugger is handed to the panel and not stored here, so the getter always
                // reflects the panel's current value.
                panel.Debugger = value;
            }
        }

        /// <summary>
        /// Gets currently selected frame.
        /// </summary>
        [Browsable(false)]
        public StackFrame? SelectedFrame => panel.SelectedFrame;

        /// <summary>
        /// Gets a <see cref="MitaVo.CallStackPanel"/> contained in this view.
        /// </summary>
        [Browsable(false)]
        public MitaVo.CallStackPanel CallStackPanel => panel;

        /// <summary>
        /// Sets call stacks.
        /// </summary>
        /// <param name="frames">An array of hierarchically arranged frames.</param>
        public void SetFrames(StackFrame[] frames)
        {
            // The array goes to the panel unchanged, and the panel decides how the tree is rebuilt
            // from it.
            panel.SetFrames(frames);
        }
    }
}

using System;

using Veldevik.Common;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    public partial class DebugMenu : MenuBarItem
    {
        public MenuFlyoutItem StartDebugMenuItem;
        public MenuFlyoutItem StartWithoutDebugMenuItem;
        public MenuFlyoutItem CompileMenuItem;
        public MenuFlyoutItem StopDebugMenuItem;
        public MenuFlyoutItem DebugBreakMenuItem;
        public MenuFlyoutItem StepIntoMenuItem;
        public MenuFlyoutItem StepOverMenuIem;
        public MenuFlyoutItem StepOutMenuIem;
        public MenuFlyoutItem EvaluateMenuItem;
        public MenuFlyoutItem RunToCursorMenuItem;

		IScriptDebuggerBase debugger;

		IDebuggerUICommands defaultCommands;

        AllowedDebuggerCommands allowedDebuggerCommands = DebuggerConsts.DefaultAllowedDebuggerCommands;

        public DebugMenu()
        {
            InitializeComponent();
            defaultCommands = new DefaultDebuggerUICommands(null);
            UpdateDebugButtonsVisibility();
        }

        public event EventHandler DebuggerPreStartup;

        public AllowedDebuggerCommands AllowedDebuggerCommands
        {
            get
            {
                return allowedDebuggerCommands;
            }
            set
            {
                if (allowedDebuggerCommands == value)
                    return;
                allowedDebuggerCommands = value;
                OnAllowedDebuggerCommandsChanged();
            }
        }

        /// <summary>
        /// Gets the default command handler.
        /// </summary>
        public IDebuggerUICommands DefaultCommands => defaultCommands;

        public IScriptDebuggerBase Debugger
        {
            get => debugger;
            set
            {
                if (debugger == value)
                    return;
                if (debugger != null)
                    debugger.StateChanged -= Debugger_StateChanged;
                debugger = value;
                if (debugger != null)
                {
                    debugger.StateChanged += Debugger_StateChanged;
                }
                defaultCommands = new DefaultDebuggerUICommands(debugger);
                UpdateDebugButtonsVisibility();
                UpdateDebugButtons();
            }
        }

        public IDebuggerUICommands CommandsListener { get; set; }

        public void Localize()
        {
            LoadFromResource();
        }

        protected virtual void OnAllowedDebuggerCommandsChanged()
        {
            UpdateDebugButtonsVisibility();
        }

        MenuFlyoutItem FindMenuItem(string name)
        {
            for(int i=0;i<Count;i++)
            {
                var mi = this[i] as MenuFlyoutItem;
                if (mi != null && string.Compare(mi.Text, name) == 0)
                {
                    return mi;
                }
            }
            return null;
        }

        void InitImages()
        {
        }
    }
}

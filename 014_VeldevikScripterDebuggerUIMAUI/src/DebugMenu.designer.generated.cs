/*
 * Creates and adds ten Debug menu items, binding each command to its click handler.
 */
using Veldevik.Common;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    public partial class DebugMenu
    {
        void InitializeComponent()
        {
            this.CompileMenuItem = new MenuFlyoutItem();
            this.StartDebugMenuItem = new MenuFlyoutItem();
            this.StopDebugMenuItem = new MenuFlyoutItem();
            this.DebugBreakMenuItem = new MenuFlyoutItem();
            this.StepIntoMenuItem = new MenuFlyoutItem();
            this.StepOverMenuIem = new MenuFlyoutItem();
            this.StepOutMenuIem = new MenuFlyoutItem();
            this.EvaluateMenuItem = new MenuFlyoutItem();
            this.RunToCursorMenuItem = new MenuFlyoutItem();
            this.StartWithoutDebugMenuItem = new MenuFlyoutItem();

            Add(CompileMenuItem);
            Add(StartDebugMenuItem);
            Add(StartWithoutDebugMenuItem);
            Add(StopDebugMenuItem);
            Add(DebugBreakMenuItem);
            Add(StepIntoMenuItem);
            Add(StepOverMenuIem);
            Add(StepOutMenuIem);
            Add(EvaluateMenuItem);
            Add(RunToCursorMenuItem);

			Text = "Debug";
			CompileMenuItem.Text = StringConsts.DebuggerCompile;
			StartDebugMenuItem.Text  = StringConsts.DebuggerStart;
			StartWithoutDebugMenuItem.Text = StringConsts.StartWithoutDebugging;
			StopDebugMenuItem.Text = StringConsts.DebuggerStop;
			StopDebugMenuItem.IsEnabled = false;
			DebugBreakMenuItem.Text = StringConsts.DebuggerBreak;
			StepIntoMenuItem.Text = StringConsts.DebuggerStepInto;
			StepOverMenuIem.Text = StringConsts.DebuggerStepOver;
			StepOutMenuIem.Text = StringConsts.DebuggerStepOut;
			EvaluateMenuItem.Text = StringConsts.DebuggerEvaluate;
			EvaluateMenuItem.IsEnabled = false;
			RunToCursorMenuItem.Text = StringConsts.RunToCursor;
			RunToCursorMenuItem.IsEnabled = false;

			CompileMenuItem.Command = new Command(() => { CompileMenuItem_Click(); });

			StartDebugMenuItem.Command = new Command(() => { StartDebugMenuItem_Click(); });

			StartWithoutDebugMenuItem.Command = new Command(() => { StartWithoutDebugMenuItem_Click(); });

			StopDebugMenuItem.Command = new Command(() => { StopDebugMenuItem_Click(); });

			DebugBreakMenuItem.Command = new Command(() => { DebugBreakMenuItem_Click(); });

			StepIntoMenuItem.Command = new Command(() => { StepIntoMenuItem_Click(); });

			StepOverMenuIem.Command = new Command(() => { StepOverMenuItem_Click(); });

			StepOutMenuIem.Command = new Command(() => { StepOutMenuItem_Click(); });

			EvaluateMenuItem.Command = new Command(() => { EvaluateExpressionMenuItem_Click(); });

			RunToCursorMenuItem.Command = new Command(() => { RunToCursorMenuItem_Click(); });

			InitImages();
        }
    }
}

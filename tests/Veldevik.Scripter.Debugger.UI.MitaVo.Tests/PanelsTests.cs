using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MitaVo;
using Veldevik.Common;
using Xunit;
using SymbolKind = Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion.SymbolKind;

namespace Veldevik.Scripter.Debugger.UI.MitaVo.Tests
{
    // One class: the panels share the toolkit's static state (clipboard, shown windows).
    public class PanelsTests
    {
        private static IEnumerable<Control> All(Control c) => c.Children.SelectMany(x => All(x).Prepend(x));

        private static T Find<T>(Control c) => All(c).OfType<T>().First();

        private static string[] Rows(ListView list) => list.Items.Select(x => x.ToString()).ToArray();

        private static string[] Rows(VirtualTreeControl tree) => tree.RootItem.Items.Select(x => x.Text).ToArray();

        private static FakeDebugger BrokenDebugger()
        {
            var d = new FakeDebugger { State = DebuggerState.Break };
            d.Evaluator.Values["x"] = "5";
            d.Evaluator.Values["p"] = "{Point}";
            d.Evaluator.Values["p.X"] = "1";
            d.Evaluator.Children["p"] = new[] { "X" };
            return d;
        }

        private static void DoubleClick(Control c) => c.RaiseMouseDoubleClick(new MouseEventArgs(default));

        [Fact]
        public void BreakpointsPanel_ListsSortedAndTogglesEnablesDeletes()
        {
            var d = new FakeDebugger();
            var panel = new BreakpointsPanel { Debugger = d.Api };
            var list = Find<VirtualListBox>(panel);
            d.Breakpoints.AddBreakpoint("b.py", 7);
            d.Breakpoints.AddBreakpoint("a.py", 3);
            Assert.Equal(new[] { "a.py (line: 3)", "b.py (line: 7)" }, list.Items.Select(x => x.Text));

            var changed = new List<BreakpointChangedEventArgs>();
            panel.BreakpointStateChanged += (s, e) => changed.Add(e);
            panel.BreakpointDeleted += (s, e) => changed.Add(e);
            list.SelectedIndex = 0;
            list.Items[0].IsChecked = false;
            Assert.False(d.Breakpoints.Breakpoints.Single(x => x.FilePath == "a.py").Enabled);

            list.SelectedIndex = 1;
            list.ContextMenuStrip.Show();
            list.ContextMenuStrip.Items[0].PerformClick();
            Assert.Equal(new[] { "a.py" }, d.Breakpoints.Breakpoints.Select(x => x.FilePath));
            Assert.Equal(new[] { 3, 7 }, changed.Select(x => x.Breakpoint.LineNumber));

            panel.Toggle("a.py", 3);
            Assert.Empty(d.Breakpoints.Breakpoints);
            Assert.Empty(list.Items);
        }

        [Fact]
        public void CallStackPanel_ShowsFramesAndSwitchesToUserFrame()
        {
            var d = new FakeDebugger { State = DebuggerState.Break };
            var panel = new CallStackPanel { Debugger = d.Api };
            var file = Path.GetTempFileName();
            panel.SetFrames(new[]
            {
                new StackFrame { Name = "inner", File = file, Line = 5, IsManaged = true, IsMyCode = true },
                new StackFrame { Name = "lib (x)", IsManaged = true },
            });
            Assert.Equal(new[] { "inner Line 5", "lib" }, Rows(panel.ResultsTreeView));

            panel.IsLineNumberVisible = false;
            Assert.Equal("inner", Rows(panel.ResultsTreeView)[0]);

            StackFrame clicked = null;
            panel.CallStackClick += (s, e) => clicked = e.StackFrame;
            panel.ResultsTreeView.SelectedItem = panel.ResultsTreeView.RootItem.Items[1];
            DoubleClick(panel.ResultsTreeView.ListBox);
            Assert.Null(clicked);
            panel.ResultsTreeView.SelectedItem = panel.ResultsTreeView.RootItem.Items[0];
            DoubleClick(panel.ResultsTreeView.ListBox);
            Assert.Equal("inner", clicked.Name);
            Assert.Contains("SwitchToStackFrame inner", d.Calls);

            d.State = DebuggerState.Running;
            Assert.Empty(panel.ResultsTreeView.RootItem.Items);
            File.Delete(file);
        }

        [Fact]
        public void CallStackPanel_KeepsTheWholeMethodNameBeforeItsParameters()
        {
            var panel = new CallStackPanel { Debugger = new FakeDebugger { State = DebuggerState.Break }.Api };
            panel.SetFrames(new[] { new StackFrame { Name = "run(x)", IsManaged = true } });
            Assert.Equal(new[] { "run" }, Rows(panel.ResultsTreeView));
        }

        [Fact]
        public async Task LocalsAndWatches_EvaluateExpandAndSetValue()
        {
            var d = BrokenDebugger();
            var locals = new LocalsPanel { Debugger = d.Api, Parent = new Window() };
            var tree = locals.ResultsTreeView;
            await locals.EvaluateVariables(new[] { "x", "p", "nope" });
            Assert.Equal(new[] { "x (int) = 5", "p (int) = {Point}", "nope = Error: unknown name" }, Rows(tree));

            tree.RootItem.Items[1].Expand();
            Assert.Equal("X (int) = 1", tree.RootItem.Items[1].Items.Single().Text);

            string added = null;
            locals.AddToWatchClick += (s, e) => added = e.Expression;
            tree.SelectedItem = tree.RootItem.Items[0];
            locals.RunAddToWatchCommand();
            Assert.Equal("x", added);

            locals.RunSetValueCommand();
            var dialog = App.Windows.OfType<EditValueDialog>().Single();
            Assert.Equal(("x", "5"), (dialog.LeftSideExpression, dialog.RightSideExpression));
            dialog.RightSideExpression = "6";
            dialog.ModalResult = ModalResult.OK;
            for (int i = 0; i < 200 && Rows(tree)[0] != "x (int) = 6"; i++)
                await Task.Delay(25);
            Assert.Equal("x (int) = 6", Rows(tree)[0]);

            var watches = new WatchesPanel { Debugger = d.Api };
            await watches.AddWatch("x");
            await watches.AddWatch("p.X", checkIfExists: true, selectAdded: true);
            Assert.Equal(new[] { "x (int) = 6", "p.X (int) = 1" }, Rows(watches.ResultsTreeView));
            await watches.EvaluateWatchExpressions(); // the added watch is selected by the next evaluation
            Assert.Equal("p.X", watches.SelectedWatch);
            await watches.DeleteSelectedWatch();
            Assert.Equal(new[] { "x (int) = 6" }, Rows(watches.ResultsTreeView));

            d.State = DebuggerState.None;
            Assert.Empty(watches.ResultsTreeView.RootItem.Items);
        }

        [Fact]
        public async Task LocalsPanel_SetValueDropsChildrenTheNewValueHasNot()
        {
            var d = BrokenDebugger();
            var locals = new LocalsPanel { Debugger = d.Api, Parent = new Window() };
            var tree = locals.ResultsTreeView;
            await locals.EvaluateVariables(new[] { "p" });
            var p = tree.RootItem.Items[0];
            p.Expand();
            Assert.Equal("X (int) = 1", p.Items.Single().Text);

            d.Evaluator.Children.Remove("p"); // the new value has no members
            tree.SelectedItem = p;
            locals.RunSetValueCommand();
            var dialog = App.Windows.OfType<EditValueDialog>().Single();
            dialog.RightSideExpression = "7";
            dialog.ModalResult = ModalResult.OK;
            for (int i = 0; i < 200 && Rows(tree)[0] != "p (int) = 7"; i++)
                await Task.Delay(25);
            Assert.Equal("p (int) = 7", Rows(tree)[0]);
            Assert.Empty(p.Items);
        }

        [Fact]
        public void ThreadsPanel_ListsAndActivatesThreads()
        {
            var d = new FakeDebugger { State = DebuggerState.Break };
            var panel = new ThreadsPanel { Debugger = d.Api };
            panel.SetThreads(new[]
            {
                new ThreadInfo { ThreadId = 1, Title = "Main", IsActive = true },
                new ThreadInfo { ThreadId = 2, Title = "Worker" },
                new ThreadInfo { ThreadId = 3, Title = "Native", HasNoManagedFrames = true },
            });
            Assert.Equal(new[] { "Main | 1 | ", "Worker | 2 | ", "Native | 3 | " }, Rows(panel.ThreadsListView));

            panel.ThreadsListView.SelectedIndex = 2;
            DoubleClick(panel.ThreadsListView);
            panel.ThreadsListView.SelectedIndex = 1;
            DoubleClick(panel.ThreadsListView);
            Assert.Equal(new[] { "ActivateThread 2" }, d.Calls);
        }

        [Fact]
        public void ErrorsPanel_ShowsScriptErrorsFilteredAndNavigates()
        {
            var d = new FakeDebugger();
            var panel = new ErrorsPanel { Debugger = d.Api };
            var list = Find<ListView>(panel);
            d.Run.RaiseErrors(
                new ScriptCompilationDiagnostic { Code = "E1", Message = "invalid syntax", FileName = "a.py", Line = 2, Kind = ScriptCompilationDiagnosticKind.Error },
                new ScriptCompilationDiagnostic { Code = "W1", Message = "unused", FileName = "a.py", Line = 0, Kind = ScriptCompilationDiagnosticKind.Warning });
            Assert.Equal(new[] { "W1 | unused | a.py | 1", "E1 | invalid syntax | a.py | 3" }, Rows(list));
            Assert.Equal(new[] { "1 Error", "1 Warning" }, panel.ToolBar.Items.Select(x => x.Text));

            ScriptCompilationDiagnostic? clicked = null;
            panel.ErrorClick += (s, e) => clicked = e.Error;
            list.SelectedIndex = 1;
            DoubleClick(list);
            Assert.Equal("E1", clicked?.Code);

            panel.ToolBar.ClickTool(panel.ToolBar.Items[0].UniqueId);
            Assert.Equal(new[] { "W1 | unused | a.py | 1" }, Rows(list));

            d.Run.RaiseCompiled();
            Assert.Empty(list.Items);
        }

        [Fact]
        public void OutputPanel_ShowsDebuggerAndGeneralLines()
        {
            var d = new FakeDebugger();
            var panel = new OutputPanel { Debugger = d.Api };
            var box = (OutputTextBox)panel.OutputControl;
            d.Log("hello\n");
            panel.WriteLineAndWait("general", OutputMessageKind.Normal);
            Assert.Equal(new[] { "hello", "general", "" }, box.Lines);

            panel.ToolBar.ClickTool(panel.ToolBar.Items[0].UniqueId);
            Assert.Equal(new[] { "general", "" }, box.Lines);

            panel.Clear();
            Assert.False(panel.OutputTextBox.HasText);
        }

        [Fact]
        public void OutputPanel_ShowsALineWrittenInPiecesWhole()
        {
            // debugpy may send the pieces of one print as separate output events.
            var d = new FakeDebugger();
            var panel = new OutputPanel { Debugger = d.Api };
            var box = (OutputTextBox)panel.OutputControl;
            d.Log("item");
            d.Log(" 1 beta 9\n");
            for (int i = 0; i < 200 && box.IsEmpty; i++)
                Thread.Sleep(25);
            lock (App.UILock)
                Assert.Equal(new[] { "item 1 beta 9", "" }, box.Lines);
        }

        [Fact]
        public void OutputPanel_ShowsConsoleTextOnceWithItsSingleCharacters()
        {
            var panel = new OutputPanel();
            var box = (OutputTextBox)panel.OutputControl;
            Console.Write("ab");
            Console.Write('c');
            Console.WriteLine();
            for (int i = 0; i < 200 && box.IsEmpty; i++)
                Thread.Sleep(25);
            lock (App.UILock)
                Assert.Equal(new[] { "abc", "" }, box.Lines);
        }

        [Fact]
        public void FindResultsPanel_ShowsRangesAndNavigates()
        {
            var panel = new FindResultsPanel();
            var list = Find<ListView>(panel);
            panel.AddFindResults(new RangeList { new FileRange(new Point(0, 4), new Point(3, 4), "/src/a.py", "  x = 1 ") });
            Assert.Equal(new[] { "/src/a.py | 5 | x = 1" }, Rows(list));
            Assert.Equal("Find Symbols Result - 1 match found", panel.ToolBar.Items[0].Text);

            IFileRange clicked = null;
            panel.FindResultClick += (s, e) => clicked = e.FileRange;
            list.SelectedIndex = 0;
            DoubleClick(list);
            Assert.Equal("/src/a.py", clicked.FileName);

            panel.ShowFileNames = false;
            Assert.Equal(new[] { "5 | x = 1" }, Rows(list));
        }

        private sealed class RecordingCommands : IDebuggerUICommands
        {
            public readonly List<string> Calls = new();
            private bool Add(string name) { Calls.Add(name); return true; }
            public bool PreStartup() => Add(nameof(PreStartup));
            public bool Compile() => Add(nameof(Compile));
            public bool Start() => Add(nameof(Start));
            public bool StartWithoutDebug() => Add(nameof(StartWithoutDebug));
            public bool Stop() => Add(nameof(Stop));
            public bool Break() => Add(nameof(Break));
            public bool Continue() => Add(nameof(Continue));
            public bool StepInto() => Add(nameof(StepInto));
            public bool StepOver() => Add(nameof(StepOver));
            public bool StepOut() => Add(nameof(StepOut));
            public bool RunToCursor() => Add(nameof(RunToCursor));
            public bool EvaluateExpression() => Add(nameof(EvaluateExpression));
            public bool EvaluateCurrentException() => Add(nameof(EvaluateCurrentException));
        }

        [Theory]
        [InlineData(DebuggerState.None, "start compile", "Start")]
        [InlineData(DebuggerState.Running, "stop break", "Continue")]
        [InlineData(DebuggerState.Break, "start stop stepOut evaluate", "Continue")]
        public void DebuggerController_EnablesCommandsByState(DebuggerState state, string enabled, string startText)
        {
            var c = new DebuggerController { Debugger = new FakeDebugger { State = state }.Api };
            var flags = new[] { ("start", c.CanStartDebug), ("compile", c.CanCompile), ("stop", c.CanStop), ("break", c.CanBreak), ("stepOut", c.CanStepOut), ("evaluate", c.CanEvaluate) };
            Assert.Equal(enabled, string.Join(" ", flags.Where(x => x.Item2).Select(x => x.Item1)));
            Assert.Equal(startText, c.StartDebugMenuText);
        }

        [Fact]
        public void ToolbarAndMenu_FollowControllerAndRunItsCommands()
        {
            var d = new FakeDebugger();
            var rec = new RecordingCommands();
            var c = new DebuggerController { Debugger = d.Api, CommandsListener = rec };
            var kinds = new List<DebuggerControllerCommandKind>();
            c.AfterCommand += (s, e) => kinds.Add(e.Command);
            var bar = new DebuggerControlToolbar { Controller = c };
            var menu = new DebugMenu { Controller = c };
            Assert.False(bar.GetToolEnabled(bar.ButtonIdStepOut));
            Assert.False(menu.StepOutMenuIem.IsEnabled);

            bar.ClickTool(bar.ButtonIdStartDebug);
            d.State = DebuggerState.Break;
            Assert.True(bar.GetToolEnabled(bar.ButtonIdStepOut));
            Assert.Equal("Continue", bar.GetToolShortHelp(bar.ButtonIdStartDebug));
            Assert.Equal("Continue", menu.StartDebugMenuItem.Text);
            bar.ClickTool(bar.ButtonIdStepOver);
            menu.StepIntoMenuItem.PerformClick();
            bar.ClickTool(bar.ButtonIdStartDebug);
            Assert.Equal(new[] { "PreStartup", "Start", "StepOver", "StepInto", "Continue" }, rec.Calls);
            Assert.Equal(DebuggerControllerCommandKind.StepInto, kinds[2]);

            c.AllowedDebuggerCommands = AllowedDebuggerCommands.All & ~AllowedDebuggerCommands.StepOut;
            Assert.False(bar.GetToolVisible(bar.ButtonIdStepOut));
            Assert.False(menu.StepOutMenuIem.Visible);
        }

        [Fact]
        public async Task EvaluateDialog_EvaluatesAndAddsWatch()
        {
            var d = BrokenDebugger();
            var c = new DebuggerController { Debugger = d.Api };
            WatchAddedEventArgs added = null;
            c.WatchAdded += (s, e) => added = e;
            Assert.True(c.EvalExpression());
            var dialog = App.Windows.OfType<EvaluateDialog>().Single();
            dialog.Expression = "p";
            await dialog.EvaluateCurrentExpressionAsync();
            Assert.Equal(new[] { "p (int) = {Point}" }, Rows(Find<VirtualTreeControl>(dialog)));

            All(dialog).OfType<Button>().Single(x => x.Text == StringConsts.AddWatchCaptionEvaluateDlg).PerformClick();
            Assert.Equal("p", added.Expression);
            dialog.ModalResult = ModalResult.Cancel;
            Assert.DoesNotContain(dialog, App.Windows);
        }

        [Fact]
        public void ExpressionComboBox_ImagesComeInTheirResolution()
        {
            Assert.Equal(16, ExpressionComboBox.GetImage(SymbolKind.Class, isSmall: true, isDark: false).Width);
            Assert.Equal(32, ExpressionComboBox.GetImage(SymbolKind.Method, isSmall: false, isDark: true).Width);
        }
    }
}

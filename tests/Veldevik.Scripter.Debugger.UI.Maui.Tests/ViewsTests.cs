using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using MitaVo.Maui;
using Veldevik.Common;
using Veldevik.Maui;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using Veldevik.Scripter.Debugger.UI.MitaVo.Tests;
using Veldevik.Scripter.Integration.MAUI;
using Veldevik.Scripter.Integration.MitaVo;
using Xunit;

namespace Veldevik.Scripter.Debugger.UI.MAUI.Tests
{
    // One class: the views share static lists (ErrorList, ThreadList, FindResultsList) and the toolkit's state.
    public class ViewsTests
    {
        static ViewsTests() => DispatcherProvider.SetCurrent(new ToolkitDispatcherProvider());

        private static IEnumerable<Element> All(Element e) =>
            ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().SelectMany(x => All(x).Prepend(x));

        private static T Find<T>(Element e) => All(e).OfType<T>().First();

        private static void RunMenu(View view, string text) =>
            ((MenuFlyout)FlyoutBase.GetContextFlyout(view)).OfType<MenuFlyoutItem>().Single(x => x.Text == text).Command.Execute(null);

        private static string[] Rows(global::MitaVo.VirtualTreeControl tree) => tree.RootItem.Items.Select(x => x.Text).ToArray();

        [Fact]
        public void ErrorsView_ShowsScriptErrorsFilteredAndNavigates()
        {
            var d = new FakeDebugger();
            var view = new ErrorsView { Debugger = d.Api };
            d.Run.RaiseErrors(
                new ScriptCompilationDiagnostic { Code = "E1", Message = "invalid syntax", FileName = "a.py", Line = 2, Kind = ScriptCompilationDiagnosticKind.Error },
                new ScriptCompilationDiagnostic { Code = "W1", Message = "unused", FileName = "a.py", Line = 0, Kind = ScriptCompilationDiagnosticKind.Warning });
            Assert.Equal(new[] { "W1", "E1" }, ErrorsView.ErrorList.Select(x => x.Code));
            Assert.Equal(("invalid syntax", "a.py", 2), (ErrorsView.ErrorList[1].Description, ErrorsView.ErrorList[1].File, ErrorsView.ErrorList[1].Line));

            ScriptCompilationDiagnostic? clicked = null;
            view.ErrorClick += (s, e) => clicked = e.Error;
            Find<CollectionView>(view).SelectedItem = ErrorsView.ErrorList[1];
            Assert.Equal(("E1", 1), (view.SelectedError.Code, view.SelectedIndex));
            RunMenu(Find<CollectionView>(view), "Next Error");
            Assert.Equal("E1", clicked?.Code);
            RunMenu(Find<CollectionView>(view), "Copy");
            Assert.Contains("invalid syntax", global::MitaVo.Clipboard.GetText());

            d.Run.RaiseCompiled();
            Assert.Empty(ErrorsView.ErrorList);
        }

        [Fact]
        public void ThreadsView_ListsActivatesAndClearsOnResume()
        {
            var d = new FakeDebugger { State = DebuggerState.Break };
            var view = new ThreadsView { Debugger = d.Api };
            view.SetThreads(new[]
            {
                new ThreadInfo { ThreadId = 1, Title = "Main", IsActive = true },
                new ThreadInfo { ThreadId = 3, Title = "Native", HasNoManagedFrames = true },
                new ThreadInfo { ThreadId = 2, Title = "Worker" },
            });
            Assert.Equal(new[] { "Main 1", "Native 3", "Worker 2" }, ThreadsView.ThreadList.Select(x => x.Name + " " + x.Id));

            var list = Find<CollectionView>(view);
            foreach (var i in new[] { 1, 2 })
            {
                list.SelectedItem = ThreadsView.ThreadList[i];
                RunMenu(list, "Activate Thread");
            }

            Assert.Equal(new[] { "ActivateThread 2" }, d.Calls);
            RunMenu(list, "Copy");
            Assert.Contains("Worker", global::MitaVo.Clipboard.GetText());
            d.State = DebuggerState.Running;
            Assert.Empty(ThreadsView.ThreadList);
        }

        [Fact]
        public void FindResultsView_ShowsRangesAndNavigates()
        {
            var view = new FindResultsView();
            view.AddFindResults(new RangeList { new FileRange(new Point(0, 4), new Point(3, 4), "/src/a.py", "  x = 1 ") });
            Assert.Equal(("/src/a.py", 4, "x = 1"), (FindResultsView.FindResultsList[0].File, FindResultsView.FindResultsList[0].Line, FindResultsView.FindResultsList[0].Source));

            IFileRange clicked = null;
            view.FindResultClick += (s, e) => clicked = e.FileRange;
            var list = Find<CollectionView>(view);
            list.SelectedItem = FindResultsView.FindResultsList[0];
            RunMenu(list, "Go to Location");
            Assert.Equal("/src/a.py", clicked?.FileName);
        }

        [Fact]
        public void ErrorsView_ShowsItsFilterButtonsAboveTheList()
        {
            var view = new ErrorsView();
            Assert.Equal((0, 1), (Grid.GetRow(Find<SimpleToolBarView>(view)), Grid.GetRow(Find<CollectionView>(view))));
        }

        [Fact]
        public void FindResultsView_ShowsTheMatchCountAboveTheResults()
        {
            var view = new FindResultsView();
            view.AddFindResults(new RangeList { new FileRange(new Point(0, 4), new Point(3, 4), "/src/a.py", "x = 1") });
            var list = Find<CollectionView>(view);
            var count = Find<SimpleToolBarView.ToolBarLabel>(view);
            Assert.Equal((0, 1, "Find Symbols Result - 1 match found"), (Grid.GetRow(Find<SimpleToolBarView>(view)), Grid.GetRow(list), count.Text));
            view.AddFindResult(new FileRange(new Point(0, 5), new Point(3, 5), "/src/a.py", "y = 2"));
            Assert.Equal("Find Symbols Results - 2 matches found", count.Text);
            RunMenu(list, "Clear All");
            Assert.Equal("Find Symbols Results - 0 matches found", count.Text);
        }

        [Fact]
        public void FindResultsView_EachRowKeepsItsOwnLabels()
        {
            var template = Find<CollectionView>(new FindResultsView()).ItemTemplate;
            var first = (Grid)template.CreateContent();
            template.CreateContent();
            Assert.All(first.Children, x => Assert.Same(first, ((Element)x).Parent));
        }

        [Fact]
        public async Task CallStackLocalsAndWatches_ShowWhatTheDebuggerReports()
        {
            var d = new FakeDebugger { State = DebuggerState.Break };
            d.Evaluator.Values["x"] = "5";
            var callStack = new CallStackView { Debugger = d.Api };
            callStack.SetFrames(new[] { new StackFrame { Name = "inner", Line = 5, IsManaged = true, IsMyCode = true } });
            Assert.Equal(new[] { "inner" }, Rows(callStack.CallStackPanel.ResultsTreeView));
            Assert.Same(callStack, global::MitaVo.ControlView.GetContainer(callStack.CallStackPanel.ResultsTreeView));

            var locals = new LocalsView { Debugger = d.Api };
            await locals.LocalsPanel.EvaluateVariables(new[] { "x", "nope" });
            Assert.Equal(new[] { "x (int) = 5", "nope = Error: unknown name" }, Rows((global::MitaVo.VirtualTreeControl)locals.Control));

            var watches = new WatchesView { Debugger = d.Api };
            await watches.WatchesPanel.AddWatch("x");
            Assert.Equal(new[] { "x (int) = 5" }, Rows((global::MitaVo.VirtualTreeControl)watches.Control));

            d.State = DebuggerState.None;
            Assert.Empty(Rows(callStack.CallStackPanel.ResultsTreeView));
            Assert.Empty(Rows(watches.WatchesPanel.ResultsTreeView));
        }

        [Fact]
        public void OutputView_ShowsDebuggerAndGeneralLines()
        {
            var d = new FakeDebugger();
            var view = new OutputView { Debugger = d.Api };
            var log = Find<BaseLogView>(view);
            // The Debug and General filter buttons sit in a toolbar above the log.
            Assert.Equal(0, Grid.GetRow(Find<SimpleToolBarView>(view)));
            Assert.Equal(1, Grid.GetRow(log));
            d.Log("hello\n");
            view.WriteLineAndWait("general", OutputMessageKind.Normal);
            Assert.Equal(new[] { "hello", "general" }, log.Lines);
            view.Clear();
            Assert.Empty(log.Lines);
        }

        [Theory]
        [InlineData(DebuggerState.None, "start nodebug compile stepInto stepOver runToCursor")]
        [InlineData(DebuggerState.Running, "stop break")]
        [InlineData(DebuggerState.Break, "start nodebug stop stepInto stepOver stepOut evaluate runToCursor")]
        public void Toolbar_EnablesButtonsByState(DebuggerState state, string enabled)
        {
            var d = new FakeDebugger { Capabilities = DebuggerCapabilities.BreakOnStart };
            var bar = new DebuggerControlToolBarView { Debugger = d.Api };
            d.State = state;
            var buttons = new[]
            {
                ("start", bar.ButtonIdStartDebug), ("nodebug", bar.ButtonIdStartNoDebug), ("compile", bar.ButtonIdCompile),
                ("stop", bar.ButtonIdStopDebuging), ("break", bar.ButtonIdBreakAll), ("stepInto", bar.ButtonIdStepInto),
                ("stepOver", bar.ButtonIdStepOver), ("stepOut", bar.ButtonIdStepOut), ("evaluate", bar.ButtonIdEvaluate),
                ("runToCursor", bar.ButtonIdRunToCursor),
            };
            Assert.Equal(enabled, string.Join(" ", buttons.Where(x => x.Item2.IsEnabled).Select(x => x.Item1)));
        }

        [Fact]
        public void Toolbar_HidesDisallowedButtonsAndRunsCommands()
        {
            var d = new FakeDebugger { State = DebuggerState.Running };
            var bar = new DebuggerControlToolBarView { Debugger = d.Api, AllowedDebuggerCommands = AllowedDebuggerCommands.All & ~AllowedDebuggerCommands.Break };
            Assert.False(bar.ButtonIdBreakAll.IsVisible);
            ((SimpleToolBarView.ToolBarButton)bar.ButtonIdStopDebuging).PerformClick();
            Assert.Equal(new[] { "Stop" }, d.Calls);
        }

        [Fact]
        public void DebugMenu_KeepsDisallowedCommandsDisabledAsStateChanges()
        {
            var d = new FakeDebugger();
            var menu = new DebugMenu { AllowedDebuggerCommands = AllowedDebuggerCommands.All & ~AllowedDebuggerCommands.Break, Debugger = d.Api };
            d.State = DebuggerState.Running;
            Assert.False(menu.DebugBreakMenuItem.IsEnabled);
            Assert.True(menu.StopDebugMenuItem.IsEnabled);
        }

        [Fact]
        public void TabControl_HoldsThePanelsAndFocusesThem()
        {
            var d = new FakeDebugger();
            var tabs = new DebuggerPanelsTabControlView { Debugger = d.Api };
            Assert.Equal(new[] { "Output", "Breakpoints", "Call Stack", "Locals", "Watches", "Threads", "Errors", "Find Results" }, tabs.Tabs.Select(x => x.Text));
            Assert.Same(d.Api, tabs.Breakpoints.Debugger);
            Assert.Same(d.Api, tabs.Locals.Debugger);
            Assert.True(tabs.IsPanelActive(DebuggerPanelKinds.Output));

            tabs.FocusPanel(DebuggerPanelKinds.Errors);
            Assert.IsType<ErrorsView>(tabs.SelectedTab.Page);
            Assert.True(tabs.IsPanelActive(DebuggerPanelKinds.Errors));

            int changed = 0;
            tabs.ActivePanelChanged += (s, e) => changed++;
            ((IButton)tabs.Tabs[3].Button).Clicked(); // a tap on the Locals tab
            Assert.Equal((1, true), (changed, tabs.IsPanelActive(DebuggerPanelKinds.Locals)));

            tabs.VisiblePanels = DebuggerPanelKinds.Locals | DebuggerPanelKinds.Watches;
            Assert.Equal(new[] { "Locals", "Watches" }, tabs.Tabs.Select(x => x.Text));
        }

        [Fact]
        public void EditContainer_MarksTheTabOfAModifiedFileUntilUndone()
        {
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mt" + Guid.NewGuid().ToString("N") + ".py");
            System.IO.File.WriteAllText(file, "a = 1\n");
            try
            {
                var tabs = new SimpleTabControlView();
                var container = new Veldevik.Scripter.Integration.MAUI.DebugCodeEditContainer(tabs);
                container.EditorRequested += (s, e) =>
                {
                    var view = new DebugCodeEditView();
                    view.Editor.LoadFile(e.FileName);
                    e.DebugEdit = view.Editor;
                };
                var editor = container.TryActivateEditor(file);
                var title = System.IO.Path.GetFileName(file);
                Assert.Equal(title, tabs.SelectedTab.Text);

                editor.Selection.InsertText("# ");
                Assert.Equal(title + "*", tabs.SelectedTab.Text);
                editor.Undo();
                Assert.Equal(title, tabs.SelectedTab.Text);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void SyntaxEditView_ForwardsToItsEditorAndRaisesItsEventsAsItself()
        {
            var view = new Veldevik.Editor.SyntaxEditView();
            var editor = view.Editor;
            view.Control = new Veldevik.Editor.SyntaxEdit();
            Assert.Same(editor, view.Control);
            view.Text = "a = 1\nb = 2";
            view.Position = new Point(1, 1);
            view.ReadOnly = true;
            Assert.Equal(("a = 1", new Point(1, 1), true), (editor.Lines[0], editor.Position, editor.ReadOnly));
            Assert.Same(editor.Selection, view.Selection);

            object sender = null;
            view.SelectionChanged += (s, e) => sender = s;
            editor.Selection.SelectWord();
            Assert.Same(view, sender);
            Assert.Equal("b", view.Selection.SelectedText);
        }
    }
}

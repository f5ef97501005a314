using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.DataTips;
using Veldevik.Scripter.Debugger.UI.MitaVo.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Veldevik.Scripter.Debugger.UI.Tests
{
    /// <summary>
    /// The WinForms debugger panels fed by a hand-driven debugger. WinForms under Mono keeps to one
    /// thread: every test body runs on the same UI thread.
    /// </summary>
    public class PanelsTests
    {
        private static readonly UiThread Ui = UiThread.Instance;

        private static T Show<T>(T control) where T : Control
        {
            var form = new Form { Width = 400, Height = 300 };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Pump();
            return control;
        }

        /// <summary>
        /// Runs the queued BeginInvoke callbacks (Mono posts them through the X server).
        /// </summary>
        private static void Pump(Func<bool> until = null)
        {
            for (int i = 0; i < 500 && (i == 0 || (until != null && !until())); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Waits for the task while the UI thread keeps running its posted continuations.
        /// </summary>
        private static void Await(System.Threading.Tasks.Task task)
        {
            Pump(() => task.IsCompleted);
            task.GetAwaiter().GetResult();
        }

        private static FakeDebugger Paused()
        {
            var d = new FakeDebugger();
            d.Evaluator.Values["x"] = "1";
            d.Evaluator.Values["p"] = "P";
            d.Evaluator.Values["p.a"] = "2";
            d.Evaluator.Children["p"] = new[] { "a" };
            d.State = DebuggerState.Break;
            return d;
        }

        [Fact]
        public void Breakpoints_ToggleListSortedAndEnableByCheckBox() => Ui.Run(() =>
        {
            var d = new FakeDebugger();
            var panel = Show(new Breakpoints { Debugger = d.Api });
            panel.Toggle("b.py", 1);
            panel.Toggle("a.py", 10);
            panel.Toggle("a.py", 2);
            Assert.Equal(new[] { "file: a.py line: 2", "file: a.py line: 10", "file: b.py line: 1" },
                panel.lvBreakpoints.Items.Cast<ListViewItem>().Select(i => i.Text));

            Breakpoint changed = null;
            panel.BreakpointStateChanged += (s, e) => changed = e.Breakpoint;
            panel.lvBreakpoints.Items[0].Checked = false;
            Assert.False(changed.Enabled);
            Assert.Equal(2, changed.LineNumber);
            Assert.Equal(1, panel.lvBreakpoints.Items[0].ImageIndex);

            panel.Toggle("a.py", 2);
            Assert.Equal(2, d.Breakpoints.Breakpoints.Count());
            Assert.Equal(2, panel.lvBreakpoints.Items.Count);
        });

        [Fact]
        public void Breakpoints_DebuggerAssignedAfterShownListsItsBreakpoints() => Ui.Run(() =>
        {
            var first = new FakeDebugger();
            first.Breakpoints.AddBreakpoint("a.py", 3);
            var second = new FakeDebugger();
            second.Breakpoints.AddBreakpoint("b.py", 5);
            var panel = Show(new Breakpoints());

            panel.Debugger = first.Api;
            Assert.Equal(new[] { "file: a.py line: 3" }, panel.lvBreakpoints.Items.Cast<ListViewItem>().Select(i => i.Text));
            panel.Debugger = second.Api;
            Assert.Equal(new[] { "file: b.py line: 5" }, panel.lvBreakpoints.Items.Cast<ListViewItem>().Select(i => i.Text));
        });

        [Fact]
        public void CallStack_NameWithParameterListKeepsWholeMethodName() => Ui.Run(() =>
        {
            var callStack = Show(new CallStack { Debugger = Paused().Api });
            callStack.SetFrames(new[]
            {
                new StackFrame { Name = "Run(int a)", Line = 3, IsManaged = true, IsMyCode = true },
                new StackFrame { Name = "main (string[] args)", Line = 9, IsManaged = true, IsMyCode = true },
            });
            Assert.Equal(new[] { "Run", "main" }, callStack.lvCallStack.Items.Cast<ListViewItem>().Select(i => i.Text));
        });

        [Fact]
        public void CallStackAndThreads_RowsAndSwitchToUserFrame() => Ui.Run(() =>
        {
            var d = Paused();
            var file = Path.GetTempFileName();
            var callStack = Show(new CallStack { Debugger = d.Api });
            callStack.SetFrames(new[]
            {
                new StackFrame { Name = "inner", File = "/nowhere/lib.py", Line = 3, IsManaged = true, IsMyCode = true },
                new StackFrame { Name = "main", File = file, Line = 7, IsManaged = true, IsMyCode = true },
            });
            Assert.Equal(new[] { "inner Line 3", "main Line 7" }, callStack.lvCallStack.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal(0, callStack.lvCallStack.Items[0].ImageIndex);
            callStack.TrySwitchToTopUserStackFrame();
            Assert.Equal(new[] { "SwitchToStackFrame main" }, d.Calls);

            var threads = Show(new Threads { Debugger = d.Api });
            threads.SetThreads(new[] { new ThreadInfo { ThreadId = 4, Title = "Main", IsActive = true } });
            Assert.Equal(new[] { "Main", "4", "" }, threads.lvThreads.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

            d.State = DebuggerState.Running;
            Pump(() => callStack.lvCallStack.Items.Count == 0);
            Assert.Empty(callStack.lvCallStack.Items);
            Assert.Empty(threads.lvThreads.Items);
        });

        [Fact]
        public void LocalsAndWatches_EvaluateExpandAndClearWhenStopped() => Ui.Run(() =>
        {
            var d = Paused();
            var locals = Show(new Locals { Debugger = d.Api });
            Await(locals.EvaluateVariables(new[] { "x", "p" }));
            var nodes = locals.localsTreeView.Nodes;
            Assert.Equal(new[] { "x (int) = 1", "p (int) = P" }, nodes.Cast<TreeNode>().Select(n => n.Text));
            nodes[1].Expand();
            Assert.Equal("a (int) = 2", nodes[1].Nodes[0].Text);

            string added = null;
            locals.AddToWatchClick += (s, e) => added = e.Expression;
            locals.localsTreeView.SelectedNode = nodes[1].Nodes[0];
            locals.localsTreeView.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Name == "addToWatchMenuItem").PerformClick();
            Assert.Equal("p.a", added);

            var watches = Show(new Watches { Debugger = d.Api });
            watches.AddWatch("x", true, true);
            watches.AddWatch("y");
            Assert.Equal(new[] { "x (int) = 1", "y = Error: unknown name" }, watches.watchesTreeView.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("x", watches.SelectedWatch);

            d.State = DebuggerState.None;
            Assert.Empty(locals.localsTreeView.Nodes);
            Assert.Empty(watches.watchesTreeView.Nodes);
            watches.AddWatch("x");
            Assert.Empty(watches.watchesTreeView.Nodes);
        });

        [Fact]
        public void ErrorsAndOutput_ShowDiagnosticsAndLog() => Ui.Run(() =>
        {
            var d = Paused();
            var errors = Show(new Errors { Debugger = d.Api });
            d.Run.RaiseErrors(
                new ScriptCompilationDiagnostic { Message = "bad syntax", FileName = "a.py", Line = 1, Kind = ScriptCompilationDiagnosticKind.Error },
                new ScriptCompilationDiagnostic { Message = "unused", FileName = "a.py", Line = 4, Kind = ScriptCompilationDiagnosticKind.Warning });
            Assert.Contains("Stop", d.Calls);
            var rows = errors.lvErrorList.Items.Cast<ListViewItem>().ToList();
            Assert.Equal(2, rows.Count);
            Assert.Contains(rows, r => r.SubItems[1].Text == "bad syntax" && r.SubItems[3].Text == "2");
            Assert.Contains("1", errors.sslErrors.Text);

            ScriptCompilationDiagnostic clicked = default;
            errors.ErrorClick += (s, e) => clicked = e.Error;
            errors.lvErrorList.Items.Cast<ListViewItem>().First(r => r.SubItems[1].Text == "bad syntax").Selected = true;
            typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(errors.lvErrorList, new object[] { EventArgs.Empty });
            Assert.Equal("bad syntax", clicked.Message);

            d.Run.RaiseCompiled();
            Assert.Empty(errors.lvErrorList.Items);

            var output = Show(new Output { Debugger = d.Api });
            d.Log("hello from the script\n");
            Pump(() => output.lbOutput.Text.Length > 0);
            Assert.Contains("hello from the script", output.lbOutput.Text);
        });

        [Fact]
        public void Output_GeneralLabelHidesCustomLogButNotTheDebuggerLog() => Ui.Run(() =>
        {
            var d = Paused();
            var output = new Output { Debugger = d.Api };
            output.CustomLog("early\n");
            Show(output);
            Pump(() => output.lbOutput.Text.Length > 0);
            Assert.Equal("early\n", output.lbOutput.Text);
            d.Log("a");
            d.Log("b\n");
            Pump(() => output.lbOutput.Text.Contains("b"));
            Assert.Equal("early\nab\n", output.lbOutput.Text);
            output.sslGeneral.PerformClick();
            Assert.Equal("ab\n", output.lbOutput.Text);
            output.sslGeneral.PerformClick();
            Assert.Equal("ab\nearly\n", output.lbOutput.Text);
        });

        [Theory]
        [InlineData(DebuggerState.None, "tsbStartDebug tsbStartWithoutDebug tsbCompile tsbRunToCursor")]
        [InlineData(DebuggerState.Running, "tsbStopDebug tsbBreak")]
        [InlineData(DebuggerState.Break, "tsbStartDebug tsbStartWithoutDebug tsbStopDebug tsbStepInto tsbStepOver tsbStepOut tsbEvaluateExpression tsbRunToCursor")]
        public void ToolbarAndMenu_EnabledByStateVisibleByAllowedCommands(DebuggerState state, string enabled) => Ui.Run(() =>
        {
            var d = new FakeDebugger { Capabilities = DebuggerCapabilities.None };
            var toolbar = Show(new DebuggerControlToolbar());
            toolbar.Debugger = d.Api;
            d.State = state;
            Assert.Equal(enabled, string.Join(" ", toolbar.Items.Cast<ToolStripItem>().Where(i => i.Enabled).Select(i => i.Name)
                .OrderBy(n => enabled.IndexOf(n, StringComparison.Ordinal))));

            var menu = new DebugMenu();
            var strip = Show(new MenuStrip());
            strip.Items.Add(menu);
            menu.Debugger = d.Api;
            var items = menu.DropDownItems.Cast<ToolStripItem>().ToDictionary(i => i.Name);
            Assert.Equal(state != DebuggerState.Running, items["miStartDebug"].Enabled);
            Assert.Equal(state == DebuggerState.Running, items["miDebugBreak"].Enabled);
            Assert.Equal(state == DebuggerState.None ? "Start" : "Continue", items["miStartDebug"].Text);

            toolbar.AllowedDebuggerCommands = AllowedDebuggerCommands.Start | AllowedDebuggerCommands.Stop;
            menu.AllowedDebuggerCommands = AllowedDebuggerCommands.Break;
            Assert.Equal(new[] { "tsbStartDebug", "tsbStopDebug" }, toolbar.Items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Name).OrderBy(n => n));
            Assert.Equal(new[] { "miDebugBreak" }, menu.DropDownItems.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Name));
        });

        [Fact]
        public void ToolbarClicks_GoToListenerFirst() => Ui.Run(() =>
        {
            var d = Paused();
            var toolbar = Show(new DebuggerControlToolbar { Debugger = d.Api });
            var listener = new Listener();
            toolbar.CommandsListener = listener;
            toolbar.Items["tsbStepOver"].PerformClick();
            toolbar.Items["tsbStartDebug"].PerformClick();
            Assert.Equal(new[] { "StepOver", "Continue" }, listener.Calls);
        });

        [Fact]
        public void DebugMenu_ClicksBeforeADebuggerIsAssignedGoToTheListener() => Ui.Run(() =>
        {
            var menu = new DebugMenu();
            var listener = new Listener();
            menu.CommandsListener = listener;
            int preStartups = 0;
            menu.DebuggerPreStartup += (s, e) => preStartups++;
            foreach (var name in new[] { "miStartDebug", "miStartWithoutDebug", "miStepInto", "miStepOver" })
                menu.DropDownItems[name].PerformClick();
            Assert.Equal(new[] { "Start", "StartWithoutDebug", "StepInto", "StepOver" }, listener.Calls);
            Assert.Equal(4, preStartups);
        });

        [Fact]
        public void EvaluateDialogAndDataTip_EvaluateThroughTheDebugger() => Ui.Run(() =>
        {
            var d = Paused();
            using (var dialog = new EvaluateDialog(EvaluateDialog.CodeCompletionOptions.Disabled) { Debugger = d.Api, Expression = "p" })
            {
                dialog.Show();
                Await(dialog.EvaluateCurrentExpressionAsync());
                var tree = (TreeView)dialog.Controls.Find("resultsTreeView", true).Single();
                Assert.Equal("p (int) = P", tree.Nodes[0].Text);
                string watch = null;
                dialog.WatchAdded += (s, e) => watch = e.Expression;
                ((Button)dialog.Controls.Find("addWatchButton", true).Single()).PerformClick();
                Assert.Equal("p", watch);
            }

            var edit = Show(new TextBox());
            var tip = DataTip.Show(new DataTipShowParameters(edit, d.Api, "x", new System.Drawing.Point(5, 5)));
            Pump();
            Assert.Equal(DataTipState.Visible, tip.State);
            tip.Close();
            Assert.Equal(DataTipState.Hidden, tip.State);

            // A root tip of an expression that fails to evaluate is not shown.
            var failed = DataTip.Show(new DataTipShowParameters(edit, d.Api, "nothing", new System.Drawing.Point(5, 5)));
            Assert.Equal(DataTipState.Hidden, failed.State);
        });

        [Fact]
        public void DataTipContextMenu_AddWatchTakesTheSelectedRowPastAHiddenResult() => Ui.Run(() =>
        {
            var edit = Show(new TextBox());
            var root = DataTip.Show(new DataTipShowParameters(edit, Paused().Api, "p", new System.Drawing.Point(5, 5)));
            var children = (Popup)DataTip.Show(new DataTipShowParameters(edit, Forward.Create<IScriptDebuggerBase>(new HiddenFirstChild()),
                "p", new System.Drawing.Point(5, 5), DataTipEvaluationMode.Children, root));
            Pump();
            string watch = null;
            root.AddWatchRequested += (s, e) => watch = e.Expression;

            // The list shows a and b; the hovered row is b.
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            var content = children.Content;
            var list = content.GetType().GetField("resultsListBox", flags).GetValue(content);
            list.GetType().GetField("hoveredItemIndex", flags).SetValue(list, 1);
            var menu = (ContextMenuStrip)children.GetType().GetField("contextMenu", flags).GetValue(children);
            typeof(ToolStripDropDown).GetMethod("OnOpening", flags).Invoke(menu, new object[] { new System.ComponentModel.CancelEventArgs() });
            menu.Items["cmiAddWatch"].PerformClick();
            Assert.Equal("p.b", watch);
        });

        /// <summary>
        /// Children of p whose first result is the error the data tip hides.
        /// </summary>
        private sealed class HiddenFirstChild
        {
            public IExpressionEvaluator ExpressionEvaluator
                => Forward.Create<IExpressionEvaluator>(this);

            public Task<IEnumerable<EvaluationResult>> EvaluateChildrenAsync(string expression, CancellationToken cancellationToken)
                => Task.FromResult<IEnumerable<EvaluationResult>>(new EvaluationResult[]
                {
                    new ErrorEvaluationResult("p.h", "h", "Unable to evaluate expression."),
                    new ValueEvaluationResult("p.a", "a", new EvaluatedMemberMetadata("int"), "2", false),
                    new ValueEvaluationResult("p.b", "b", new EvaluatedMemberMetadata("int"), "3", false),
                });
        }

        private sealed class Listener : IDebuggerUICommands
        {
            public readonly System.Collections.Generic.List<string> Calls = new System.Collections.Generic.List<string>();
            private bool Log(string name) { Calls.Add(name); return true; }
            public bool PreStartup() => false;
            public bool Compile() => Log("Compile");
            public bool Start() => Log("Start");
            public bool StartWithoutDebug() => Log("StartWithoutDebug");
            public bool Stop() => Log("Stop");
            public bool Break() => Log("Break");
            public bool Continue() => Log("Continue");
            public bool StepInto() => Log("StepInto");
            public bool StepOver() => Log("StepOver");
            public bool StepOut() => Log("StepOut");
            public bool RunToCursor() => Log("RunToCursor");
            public bool EvaluateExpression() => Log("EvaluateExpression");
            public bool EvaluateCurrentException() => Log("EvaluateCurrentException");
        }
    }

    /// <summary>
    /// One STA thread with a WinForms synchronization context that runs the test bodies.
    /// </summary>
    internal sealed class UiThread
    {
        public static readonly UiThread Instance = new UiThread();

        private readonly System.Collections.Concurrent.BlockingCollection<Action> work = new System.Collections.Concurrent.BlockingCollection<Action>();

        private UiThread()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public void Run(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = e; }
                    finally
                    {
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                            f.Dispose();
                        done.Set();
                    }
                });
                // A hung test fails with its name instead of stopping the run.
                if (!done.Wait(TimeSpan.FromSeconds(60)))
                    throw new TimeoutException("The test body did not finish within 60 s.");
            }

            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Veldevik.Scripter.Debugger.UI.MitaVo.Tests;
using Veldevik.Scripter.Integration;
using Xunit;

namespace Veldevik.Scripter.Debugger.UI.Tests
{
    /// <summary>
    /// A debugger that also stops: raises ExecutionStopped with the frames and variables the test gives.
    /// </summary>
    public sealed class StoppingDebugger
    {
        private DebuggerState state;

        public StoppingDebugger()
        {
            Api = Forward.Create<IScriptDebuggerBase>(this);
            Breakpoints = new FakeBreakpoints(Api);
            ScriptRun = Forward.Create<IScriptRunBase>(new FakeScriptRun());
            ExpressionEvaluator = Forward.Create<Veldevik.Scripter.Debugger.ExpressionEvaluation.IExpressionEvaluator>(Evaluator);
        }

        public event EventHandler<DebuggerStateChangedEventArgs> StateChanged;
        public event EventHandler<ExecutionStoppedEventArgs> ExecutionStopped;
        public event EventHandler<ExecutionResumedEventArgs> ExecutionResumed;
        public event EventHandler<DebuggingStoppedEventArgs> DebuggingStopped;

        public IScriptDebuggerBase Api { get; }
        public IScriptBreakpoints Breakpoints { get; }
        public IScriptRunBase ScriptRun { get; }
        public readonly FakeEvaluator Evaluator = new FakeEvaluator();
        public Veldevik.Scripter.Debugger.ExpressionEvaluation.IExpressionEvaluator ExpressionEvaluator { get; }
        public DebuggerCapabilities Capabilities => DebuggerCapabilities.None;
        public bool IsStarted => state == DebuggerState.Running || state == DebuggerState.Break;
        public StackFrame[] Frames = new StackFrame[0];
        public string[] Variables = new string[0];

        public DebuggerState State
        {
            get => state;
            set
            {
                var old = state;
                state = value;
                StateChanged?.Invoke(this, new DebuggerStateChangedEventArgs { OldState = old, NewState = value });
            }
        }

        public void Stop(string file, int line)
        {
            State = DebuggerState.Break;
            ExecutionStopped?.Invoke(this, new ExecutionStoppedEventArgs
            {
                StopReason = ExecutionStopReason.Breakpoint,
                Position = new ExecutionPosition { File = file, Line = line, StartLine = line, EndLine = line },
            });
        }

        public void Resume()
        {
            State = DebuggerState.Running;
            ExecutionResumed?.Invoke(this, new ExecutionResumedEventArgs());
        }

        public void End()
        {
            State = DebuggerState.None;
            DebuggingStopped?.Invoke(this, new DebuggingStoppedEventArgs());
        }

        public Task<StackFramesRetrievalResult> GetStackFramesAsync(System.Threading.CancellationToken token)
            => Task.FromResult(new StackFramesRetrievalResult { Frames = Frames });

        public Task<VariablesRetrievalResult> GetVariablesInScopeAsync(System.Threading.CancellationToken token)
            => Task.FromResult(new VariablesRetrievalResult { VariableNames = Variables });
    }

    public class IntegrationTests
    {
        private static readonly UiThread Ui = UiThread.Instance;
        private const int TraceStyle = 0, BreakpointStyle = 1;

        private static int[] Styles(DebugCodeEdit edit, int line) => edit.Source.LineStyles.GetLineStyles(line).Select(s => s.Style).ToArray();

        private static void Pump(Func<bool> until)
        {
            for (int i = 0; i < 100 && !until(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        [Fact]
        public void DebugCodeEdit_F9TogglesBreakpointOnCaretLine() => Ui.Run(() =>
        {
            var d = new StoppingDebugger();
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "a = 1\nb = 2\nc = 3\n");
            var edit = new DebugCodeEdit { Debugger = d.Api };
            edit.LoadFile(file);
            edit.Position = new System.Drawing.Point(0, 1);
            var onKeyDown = typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            onKeyDown.Invoke(edit, new object[] { new KeyEventArgs(Keys.F9) });
            Assert.Equal(2, d.Breakpoints.Breakpoints.Single(b => b.FilePath == file).LineNumber);
            Assert.Equal(new[] { BreakpointStyle }, Styles(edit, 1));

            onKeyDown.Invoke(edit, new object[] { new KeyEventArgs(Keys.F9) });
            Assert.Empty(d.Breakpoints.Breakpoints);
            Assert.Empty(Styles(edit, 1));
        });

        [Fact]
        public void DebuggerUIController_MarksStopLineFillsPanelsAndLocksEditors() => Ui.Run(() =>
        {
            var d = new StoppingDebugger();
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "def f(a):\n    return a\nx = f(1)\n");
            d.Evaluator.Values["a"] = "1";
            d.Variables = new[] { "a" };
            d.Frames = new[] { new StackFrame { Name = "f", File = file, Line = 2, IsManaged = true, IsMyCode = true } };

            var form = new Form { Width = 600, Height = 500 };
            var tabs = new TabControl { Dock = DockStyle.Top, Height = 250 };
            var panels = new DebuggerPanelsTabControl { Dock = DockStyle.Fill };
            form.Controls.Add(panels);
            form.Controls.Add(tabs);
            var editors = new DebugCodeEditContainer(tabs);
            editors.EditorRequested += (s, e) => { var ed = new DebugCodeEdit(); ed.LoadFile(e.FileName); e.DebugEdit = ed; };
            var controller = new DebuggerUIController(form, editors) { DebuggerPanels = panels };
            editors.Debugger = panels.Debugger = controller.Debugger = d.Api;
            form.Show();
            var edit = (DebugCodeEdit)editors.TryActivateEditor(file);
            panels.FocusPanel(DebuggerPanelKinds.Locals);

            d.State = DebuggerState.Running;
            Assert.True(edit.ReadOnly);
            d.Stop(file, 2);
            Pump(() => panels.Locals.localsTreeView.Nodes.Count > 0 && panels.Locals.localsTreeView.Nodes[0].Text.Contains("="));
            Assert.Equal(new[] { TraceStyle }, Styles(edit, 1));
            Assert.Equal(1, edit.Position.Y);
            Assert.Equal("a (int) = 1", panels.Locals.localsTreeView.Nodes[0].Text);

            panels.FocusPanel(DebuggerPanelKinds.CallStack);
            Pump(() => panels.CallStack.lvCallStack.Items.Count > 0);
            Assert.Equal("f Line 2", panels.CallStack.lvCallStack.Items[0].Text);

            d.Resume();
            Assert.Empty(Styles(edit, 1));
            d.End();
            Assert.False(edit.ReadOnly);
        });
    }
}

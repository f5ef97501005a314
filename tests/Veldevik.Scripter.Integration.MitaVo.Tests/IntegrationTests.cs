// DebuggerUIController joining the MitaVo debug editors and debugger panels to a debugger: the
// hand-driven one of 013's tests, and the DAP Python debugger (Debian's debugpy).
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MitaVo;
using Veldevik.Common;
using Veldevik.Common.Python;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.Dap;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using Veldevik.Scripter.Debugger.UI.MitaVo.Tests;
using Xunit;
using PythonDebugger = Veldevik.Scripter.Debugger.Dap.Python.ScriptDebugger;

namespace Veldevik.Scripter.Integration.MitaVo.Tests
{
    public sealed class IntegrationTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "mv" + Guid.NewGuid().ToString("N") + ".py");
        private readonly TabControl tabs = new TabControl();
        private readonly DebugCodeEditContainer container;
        private readonly DebuggerPanelsTabControl panels = new DebuggerPanelsTabControl();
        private readonly DebuggerUIController controller;

        public IntegrationTests()
        {
            File.WriteAllText(file, "def f(a):\n    b = a * 2\n    return b\nx = f(21)\nprint('value', x)\n");
            container = new DebugCodeEditContainer(tabs);
            container.EditorRequested += (s, e) =>
            {
                e.DebugEdit = new DebugCodeEdit();
                e.DebugEdit.LoadFile(e.FileName);
            };
            controller = new DebuggerUIController(null, container) { DebuggerPanels = panels };
        }

        public void Dispose() => File.Delete(file);

        private DebugCodeEdit Attach(IScriptDebuggerBase debugger)
        {
            container.Debugger = panels.Debugger = controller.Debugger = debugger;
            return container.TryActivateEditor(file);
        }

        private static bool Has(DebugCodeEdit ed, int line, int style) => ed.Source.LineStyles.GetLineStyle(line, style) != null;

        private static void ClickGutter(DebugCodeEdit ed, int line) =>
            ed.RaiseMouseDown(new MouseEventArgs(new Veldevik.Drawing.PointD(2, line * Veldevik.Editor.SyntaxEdit.LineHeight + 1)));

        [Fact]
        public void GutterClickTogglesBreakpointInDebuggerEditorAndPanel()
        {
            var d = new FakeDebugger();
            var ed = Attach(d.Api);
            var list = ((Control)panels.Breakpoints).Children.OfType<VirtualListBox>().Single();

            ClickGutter(ed, 2);
            Assert.Equal(new[] { (file, 3) }, d.Breakpoints.Breakpoints.Select(x => (x.FilePath, x.LineNumber)));
            Assert.True(Has(ed, 2, DebugCodeEdit.BreakpointStyle));
            Assert.Single(list.Items);

            ClickGutter(ed, 2);
            Assert.Empty(d.Breakpoints.Breakpoints);
            Assert.Empty(ed.Source.LineStyles);
            Assert.Empty(list.Items);
        }

        [Fact]
        public void LineBreakAboveBreakpointMovesItAndUndoMovesItBack()
        {
            var d = new FakeDebugger();
            var ed = Attach(d.Api);
            ClickGutter(ed, 2);
            ed.Position = Point.Empty;

            ed.RaiseKeyDown(new KeyEventArgs(Keys.Enter));
            Assert.Equal(4, d.Breakpoints.Breakpoints.Single().LineNumber);
            Assert.True(Has(ed, 3, DebugCodeEdit.BreakpointStyle) && ed.Modified);

            ed.RaiseKeyDown(new KeyEventArgs(Keys.Control | Keys.Z));
            Assert.Equal(3, d.Breakpoints.Breakpoints.Single().LineNumber);
            Assert.Equal(new[] { 2 }, ed.Source.LineStyles.Select(x => x.Line));
            Assert.Equal("def f(a):", ed.Lines[0]);
            Assert.False(ed.Modified);
        }

        [Fact]
        public void EditingAnOpenFileMarksItsTabTitleUntilUndone()
        {
            var ed = container.TryActivateEditor(file);
            var title = Path.GetFileName(file);
            Assert.Equal(title, tabs.SelectedPage.Text);

            ed.Selection.InsertText("# ");
            Assert.Equal(title + "*", tabs.SelectedPage.Text);
            ed.Undo();
            Assert.Equal(title, tabs.SelectedPage.Text);
        }

        [Fact]
        public void SwitchedFrameHighlightIsClearedWhenDebuggingEnds()
        {
            var d = new FakeDebugger();
            var ed = Attach(d.Api);
            var caller = new StackFrame { Index = 1, Name = "<module>", File = file, Line = 4 };

            // Stopped while paused, and stopped after a resume.
            foreach (var resume in new[] { false, true })
            {
                d.Stop(file, 2);
                d.Switch(caller);
                Assert.True(Has(ed, 3, DebugCodeEdit.StackStyle));
                if (resume)
                    d.State = DebuggerState.Running;
                d.State = DebuggerState.None;
                Assert.False(Has(ed, 3, DebugCodeEdit.StackStyle));
                Assert.False(Has(ed, 1, DebugCodeEdit.TraceStyle));
            }
        }

        [Fact]
        public void ScriptErrorsFocusErrorsPanelAndClickOpensTheLine()
        {
            var d = new FakeDebugger();
            Attach(d.Api);
            container.CloseFile(file);
            d.Run.RaiseErrors(new ScriptCompilationDiagnostic { Message = "invalid syntax", FileName = file, Line = 3, Kind = ScriptCompilationDiagnosticKind.Error });
            Assert.True(panels.IsPanelActive(DebuggerPanelKinds.Errors));

            var list = ((Control)panels.Errors).Children.OfType<ListView>().Single();
            list.SelectedIndex = 0;
            list.RaiseMouseDoubleClick(new MouseEventArgs(default));
            var ed = container.ActiveEditor;
            Assert.Equal(file, ed.FileName);
            Assert.True(ed.Focused);
        }

        private sealed class ImplementationParser : Veldevik.Syntax.SyntaxParser
        {
            public string Target;

            public override int FindImplementations(Point position, IRangeList references, bool allDocuments = false)
            {
                references.Add(new FileRange(new Point(0, 1), new Point(5, 1), Target, "b = 2"));
                return references.Count;
            }
        }

        [Fact]
        public void FindImplementationsWithoutPanelsOpensTheOnlyResult()
        {
            var other = Path.ChangeExtension(file, ".impl.py");
            File.WriteAllText(other, "a = 1\nb = 2\n");
            controller.DebuggerPanels = null;
            var ed = container.TryActivateEditor(file);
            ed.Lexer = new ImplementationParser { Target = other };

            ed.DefaultMenu.Items.Single(i => i.Name == "cmiFindImplementations").PerformClick();
            var opened = container.ActiveEditor.FileName;
            File.Delete(other);
            Assert.Equal(other, opened);
        }

        [Fact]
        public void DapDebuggerStopShowsExecutionLineAndPanelsThenClears()
        {
            if (File.Exists("/usr/bin/python3"))
                CodeEnvironment.PythonPath = "/usr/bin";
            var run = new ScriptRun();
            run.ScriptSource.FromScriptFile(file);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var d = new PythonDebugger { ScriptRun = run, RedirectConsoleOutput = true, ServerPortNumber = ((IPEndPoint)listener.LocalEndpoint).Port };
            listener.Stop();
            var ed = Attach(d);
            var stops = new BlockingCollection<ExecutionStoppedEventArgs>();
            var ended = new ManualResetEventSlim();
            d.ExecutionStopped += (s, e) => stops.Add(e);
            d.DebuggingStopped += (s, e) => ended.Set();
            ed.Position = new Point(0, 2);
            ed.RaiseKeyDown(new KeyEventArgs(Keys.F9));
            panels.FocusPanel(DebuggerPanelKinds.CallStack);
            // The frames are set on another thread; the list is read once they are all in.
            var framesSet = new ManualResetEventSlim();
            ((CallStackPanel)panels.CallStack).FramesChanged += (s, e) => framesSet.Set();

            d.StartDebugging(new DapStartDebuggingOptions { BreakOnExceptions = false });
            Assert.True(stops.TryTake(out var stop, 30000), "no stop");
            Assert.Equal(3, stop.Position.Line);
            Assert.True(Has(ed, 2, DebugCodeEdit.TraceStyle) && Has(ed, 2, DebugCodeEdit.BreakpointStyle));
            Assert.True(ed.ReadOnly);
            var tree = ((CallStackPanel)panels.CallStack).ResultsTreeView;
            Assert.True(framesSet.Wait(5000), "no frames");
            Assert.Equal(new[] { "f Line 3", "<module> Line 4" }, tree.RootItem.Items.Select(x => x.Text));

            d.Continue();
            Assert.True(ended.Wait(30000));
            Assert.False(Has(ed, 2, DebugCodeEdit.TraceStyle));
            Assert.True(Has(ed, 2, DebugCodeEdit.BreakpointStyle));
            Assert.False(ed.ReadOnly);
            // The output is flushed when the toolkit is idle, the printed line whole.
            var output = (Veldevik.Editor.SyntaxEdit)((OutputPanel)panels.Output).OutputControl;
            for (int i = 0; i < 200 && !output.Text.Contains("42"); i++)
                Thread.Sleep(25);
            Assert.Contains("value 42", output.Lines);
        }
    }
}

// The MitaVo example: opens the Python file given on the command line in a MitaVo debug editor,
// sets the breakpoint given, debugs it with the DAP Python debugger (debugpy) through
// DebuggerUIController, DebugCodeEditContainer and DebuggerPanelsTabControl, and at each stop
// prints what the editor and the panels hold; then continues to the end.
// Run: MitaVoExample <file.py> <line> [--watch expression]...
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MitaVo;
using Veldevik.Common.Python;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.Dap;
using Veldevik.Scripter.Integration.MitaVo;
using PythonDebugger = Veldevik.Scripter.Debugger.Dap.Python.ScriptDebugger;

namespace Veldevik.Examples.MitaVo
{
    public static class Program
    {
        /// <summary>The process's standard output (the output panel takes Console.Out over for itself).</summary>
        private static TextWriter Out;

        private static readonly (string Title, DebuggerPanelKinds Kind)[] Panels =
        {
            ("Call stack", DebuggerPanelKinds.CallStack),
            ("Locals", DebuggerPanelKinds.Locals),
            ("Watches", DebuggerPanelKinds.Watches),
            ("Threads", DebuggerPanelKinds.Threads),
            ("Output", DebuggerPanelKinds.Output),
            ("Errors", DebuggerPanelKinds.Errors),
        };

        public static int Main(string[] args)
        {
            Out = Console.Out;
            // Without arguments (as DemoExplorer's Run starts it): the sample beside the program, to its breakpoint line.
            if (args.Length == 0)
                args = new[] { Path.Combine(AppContext.BaseDirectory, "sample.py"), "9" };
            if (args.Length < 2 || !int.TryParse(args[1], out int line))
            {
                Console.Error.WriteLine("usage: MitaVoExample <file.py> <line> [--watch expression]...");
                return 2;
            }

            var file = Path.GetFullPath(args[0]);
            if (!File.Exists(file))
            {
                Console.Error.WriteLine("no such file: " + file);
                return 2;
            }

            // Debian's interpreter carries debugpy; a python3 found first on PATH may not.
            if (File.Exists("/usr/bin/python3"))
                CodeEnvironment.PythonPath = "/usr/bin";

            var container = new DebugCodeEditContainer(new TabControl());
            container.EditorRequested += (s, e) =>
            {
                e.DebugEdit = new DebugCodeEdit();
                e.DebugEdit.LoadFile(e.FileName);
            };
            var panels = new DebuggerPanelsTabControl();
            var controller = new DebuggerUIController(null, container) { DebuggerPanels = panels };

            var run = new ScriptRun();
            run.ScriptSource.FromScriptFile(file);
            var debugger = new PythonDebugger { ScriptRun = run, RedirectConsoleOutput = true, ServerPortNumber = FreePort() };
            container.Debugger = panels.Debugger = controller.Debugger = debugger;
            var stops = new BlockingCollection<ExecutionStoppedEventArgs>();
            var ended = new ManualResetEventSlim();
            debugger.ExecutionStopped += (s, e) => stops.Add(e);
            debugger.DebuggingStopped += (s, e) => ended.Set();

            // The breakpoint is toggled from the editor (F9 at the line), as a user would.
            var editor = container.TryActivateEditor(file);
            editor.Position = new Point(0, line - 1);
            editor.RaiseKeyDown(new KeyEventArgs(Keys.F9));
            for (int i = 2; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--watch")
                    panels.Watches.AddWatch(args[i + 1]).Wait();
            }

            Out.WriteLine("Breakpoints: " + string.Join(", ", debugger.Breakpoints.Breakpoints.Select(x => Path.GetFileName(x.FilePath) + ":" + x.LineNumber)));
            debugger.StartDebugging(new DapStartDebuggingOptions { BreakOnExceptions = false });
            int n = 0;
            while (!ended.IsSet)
            {
                if (!stops.TryTake(out var stop, 500))
                    continue;
                n++;
                Out.WriteLine();
                Out.WriteLine($"== Stop {n}: {stop.StopReason} at {Path.GetFileName(stop.Position?.File)}:{stop.Position?.Line}");
                PrintEditor(editor);
                foreach (var (title, kind) in Panels)
                    PrintPanel(panels, title, kind);
                debugger.Continue();
            }

            Out.WriteLine();
            Out.WriteLine("== Debugging ended");
            PrintEditor(editor);
            PrintPanel(panels, "Output", DebuggerPanelKinds.Output);
            PrintPanel(panels, "Errors", DebuggerPanelKinds.Errors);
            return 0;
        }

        private static void PrintEditor(DebugCodeEdit editor)
        {
            var names = new Dictionary<int, string>
            {
                [DebugCodeEdit.TraceStyle] = "execution line",
                [DebugCodeEdit.BreakpointStyle] = "breakpoint",
                [DebugCodeEdit.StackStyle] = "stack frame",
                [DebugCodeEdit.BreakpointDisabledStyle] = "disabled breakpoint",
            };
            Out.WriteLine($"[Editor] {Path.GetFileName(editor.FileName)}, read-only: {editor.ReadOnly}");
            foreach (var style in editor.Source.LineStyles.OrderBy(x => x.Line).ThenBy(x => x.Index))
                Out.WriteLine($"  line {style.Line + 1}: {names[style.Index]} | {editor.Lines[style.Line]}");
        }

        /// <summary>
        /// Brings the panel forward (the controller fills the active panel from the debugger in the
        /// background), waits until it settles and prints its rows.
        /// </summary>
        private static void PrintPanel(DebuggerPanelsTabControl panels, string title, DebuggerPanelKinds kind)
        {
            panels.FocusPanel(kind);
            var control = panels.SelectedPage.Children.Single();
            string[] rows = Rows(control);
            for (int i = 0, same = 0; i < 200 && same < 8; i++)
            {
                Thread.Sleep(25);
                var now = Rows(control);
                same = now.SequenceEqual(rows) && !now.Any(x => x.Contains("Evaluation in progress")) ? same + 1 : 0;
                rows = now;
            }

            Out.WriteLine($"[{title}]" + (rows.Length == 0 ? " (empty)" : string.Empty));
            foreach (var row in rows)
                Out.WriteLine("  " + row);
        }

        private static string[] Rows(Control panel)
        {
            var rows = new List<string>();
            // The debugger's thread fills the panels under the toolkit's lock: read them under it too.
            lock (App.UILock)
            {
                foreach (var c in All(panel))
                {
                    switch (c)
                    {
                        case VirtualTreeControl tree:
                            foreach (var item in tree.RootItem.Items)
                            {
                                rows.Add(item.Text);
                                rows.AddRange(item.Items.Select(x => "  " + x.Text));
                            }

                            break;
                        case ListView list:
                            rows.AddRange(list.Items.Select(x => x.ToString()));
                            break;
                        case Veldevik.Editor.SyntaxEdit edit:
                            rows.AddRange(edit.Lines);
                            break;
                    }
                }
            }

            return rows.ToArray();
        }

        private static IEnumerable<Control> All(Control c) => c.Children.SelectMany(x => All(x).Prepend(x));

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

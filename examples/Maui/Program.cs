// The MAUI example: builds the MauiApp, creates the MAUI debugger views (DebuggerPanelsTabControlView,
// DebuggerControlToolBarView) around the DAP Python debugger (debugpy), opens the Python file given on the
// command line, sets the breakpoint given, starts from the toolbar, and at each stop prints what the views
// hold (toolbar buttons enabled, the editor view's marked lines, call stack, locals, watches, threads, output, errors);
// then continues to the end.
// The editor side is 017's DebugCodeEditContainer holding a DebugCodeEditView (005's SyntaxEditView around
// 016's DebugCodeEdit) for each file; the MauiApp is built with UseVeldevikEditor.
// Run: MauiExample <file.py> <line> [--watch expression]...
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using MitaVo.Maui;
using Veldevik.Common.Python;
using Veldevik.Editor;
using Veldevik.Maui;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.Dap;
using Veldevik.Scripter.Debugger.UI.MAUI;
using Veldevik.Scripter.Integration.MAUI;
using Veldevik.Scripter.Integration.MitaVo;
using PythonDebugger = Veldevik.Scripter.Debugger.Dap.Python.ScriptDebugger;

namespace Veldevik.Examples.Maui
{
    public static class Program
    {
        /// <summary>The process's standard output (the output view takes Console.Out over for itself).</summary>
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
                Console.Error.WriteLine("usage: MauiExample <file.py> <line> [--watch expression]...");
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

            // Bound values need a dispatcher; there is no platform here, so the toolkit's runs them.
            DispatcherProvider.SetCurrent(new ToolkitDispatcherProvider());
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<Application>().UseVeldevikEditor();
            using var app = builder.Build();

            var container = new Veldevik.Scripter.Integration.MAUI.DebugCodeEditContainer(new SimpleTabControlView());
            container.EditorRequested += (s, e) =>
            {
                var view = new DebugCodeEditView();
                view.Editor.LoadFile(e.FileName);
                e.DebugEdit = view.Editor;
            };
            var panels = new DebuggerPanelsTabControlView();
            var toolbar = new DebuggerControlToolBarView();
            var controller = new DebuggerUIController(null, container) { DebuggerPanels = panels };

            var run = new ScriptRun();
            run.ScriptSource.FromScriptFile(file);
            var debugger = new PythonDebugger { ScriptRun = run, RedirectConsoleOutput = true, ServerPortNumber = FreePort() };
            container.Debugger = panels.Debugger = toolbar.Debugger = controller.Debugger = debugger;
            var stops = new BlockingCollection<ExecutionStoppedEventArgs>();
            var ended = new ManualResetEventSlim();
            debugger.ExecutionStopped += (s, e) => stops.Add(e);
            debugger.DebuggingStopped += (s, e) => ended.Set();

            var editor = container.TryActivateEditor(file);
            editor.Position = new Point(0, line - 1);
            editor.RaiseKeyDown(new global::MitaVo.KeyEventArgs(global::MitaVo.Keys.F9));
            for (int i = 2; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--watch")
                    panels.Watches.AddWatch(args[i + 1]).Wait();
            }

            Out.WriteLine("Breakpoints: " + string.Join(", ", debugger.Breakpoints.Breakpoints.Select(x => Path.GetFileName(x.FilePath) + ":" + x.LineNumber)));
            Out.WriteLine("Tabs: " + string.Join(", ", panels.Tabs.Select(x => x.Text)));
            PrintToolbar(toolbar);
            Click(toolbar.ButtonIdStartDebug);
            int n = 0;
            while (!ended.IsSet)
            {
                if (!stops.TryTake(out var stop, 500))
                    continue;
                n++;
                Out.WriteLine();
                Out.WriteLine($"== Stop {n}: {stop.StopReason} at {Path.GetFileName(stop.Position?.File)}:{stop.Position?.Line}");
                PrintToolbar(toolbar);
                PrintEditor(container.ActiveEditorView);
                foreach (var (title, kind) in Panels)
                    PrintPanel(panels, title, kind);
                Click(toolbar.ButtonIdStartDebug); // Continue
            }

            Out.WriteLine();
            Out.WriteLine("== Debugging ended");
            PrintToolbar(toolbar);
            PrintEditor(container.ActiveEditorView);
            PrintPanel(panels, "Output", DebuggerPanelKinds.Output);
            PrintPanel(panels, "Errors", DebuggerPanelKinds.Errors);
            return 0;
        }

        private static void Click(SimpleToolBarView.IToolBarItem button) => ((SimpleToolBarView.ToolBarButton)button).PerformClick();

        /// <summary>Prints the editor view's file, whether it is read-only and its marked lines.</summary>
        private static void PrintEditor(DebugCodeEditView view)
        {
            var names = new Dictionary<int, string>
            {
                [DebugCodeEdit.TraceStyle] = "execution line",
                [DebugCodeEdit.BreakpointStyle] = "breakpoint",
                [DebugCodeEdit.StackStyle] = "stack frame",
                [DebugCodeEdit.BreakpointDisabledStyle] = "disabled breakpoint",
            };
            Out.WriteLine($"[Editor] {Path.GetFileName(view.Editor.FileName)}, read-only: {view.ReadOnly}");
            foreach (var style in view.Source.LineStyles.OrderBy(x => x.Line).ThenBy(x => x.Index))
                Out.WriteLine($"  line {style.Line + 1}: {names[style.Index]} | {view.Lines[style.Line]}");
        }

        private static void PrintToolbar(DebuggerControlToolBarView toolbar)
        {
            // The state change reaches the toolbar through the debugger's event; give it a moment.
            Thread.Sleep(100);
            var buttons = toolbar.Items.OfType<View>().Where(x => x.IsEnabled && x.IsVisible)
                .Select(x => ToolTipProperties.GetText(x) as string);
            Out.WriteLine("[Toolbar] enabled: " + string.Join(", ", buttons));
        }

        /// <summary>
        /// Brings the panel forward (the controller fills the active panel from the debugger in the
        /// background), waits until it settles and prints its rows.
        /// </summary>
        private static void PrintPanel(DebuggerPanelsTabControlView panels, string title, DebuggerPanelKinds kind)
        {
            // Tapped as a user does: the tab's tap tells the controller which panel to fill.
            panels.FocusPanel(kind);
            ((Microsoft.Maui.IButton)panels.SelectedTab.Button).Clicked();
            var view = panels.SelectedTab.Page;
            string[] rows = Rows(view);
            for (int i = 0, same = 0; i < 200 && same < 8; i++)
            {
                Thread.Sleep(25);
                var now = Rows(view);
                same = now.SequenceEqual(rows) && !now.Any(x => x.Contains("Evaluation in progress")) ? same + 1 : 0;
                rows = now;
            }

            Out.WriteLine($"[{title}]" + (rows.Length == 0 ? " (empty)" : string.Empty));
            foreach (var row in rows)
                Out.WriteLine("  " + row);
        }

        private static string[] Rows(View view)
        {
            // The debugger's thread fills the views under the toolkit's lock (their dispatcher runs there):
            // read them under it too.
            lock (global::MitaVo.App.UILock)
            {
                switch (view)
                {
                    case CallStackView callStack:
                        return Tree(callStack.CallStackPanel.ResultsTreeView);
                    case LocalsView locals:
                        return Tree(locals.LocalsPanel.ResultsTreeView);
                    case WatchesView watches:
                        return Tree(watches.WatchesPanel.ResultsTreeView);
                    case ThreadsView:
                        return ThreadsView.ThreadList.Select(x => $"{x.Name} | {x.Id} | {x.Scope}").ToArray();
                    case ErrorsView:
                        return ErrorsView.ErrorList.Select(x => $"{x.Code} | {x.Description} | {x.File} | {x.Line + 1}").ToArray();
                    case OutputView output:
                        return All(output).OfType<BaseLogView>().Single().Lines.ToArray();
                    default:
                        return Array.Empty<string>();
                }
            }
        }

        private static string[] Tree(global::MitaVo.VirtualTreeControl tree)
        {
            var rows = new List<string>();
            foreach (var item in tree.RootItem.Items)
            {
                rows.Add(item.Text);
                rows.AddRange(item.Items.Select(x => "  " + x.Text));
            }

            return rows.ToArray();
        }

        private static IEnumerable<Element> All(Element e) =>
            ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().SelectMany(x => All(x).Prepend(x));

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

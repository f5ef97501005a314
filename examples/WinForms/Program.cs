/*
 * The WinForms example: one window with the script editors (a DebugCodeEditContainer opening the
 * files given on the command line), the debugger panels, the debug toolbar and menu, all joined by
 * a DebuggerUIController to a debugger chosen by the first file (.py: the DAP Python debugger, which
 * runs Debian's debugpy). Usage: WinFormsExample <file>... [--break <line>]... [--start] [--panel <kind>]
 * --break sets a breakpoint in the first file, --start debugs at once up to the first breakpoint,
 * --panel shows that debugger panel. WinFormsExample --designer <form>.cs opens the form designer window.
 * A .ts file opens with the TypeScript parser and a code explorer beside the editors: its tree
 * follows each parse, and a double click on a node moves the caret there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI;
using Veldevik.Common.TypeScript;
using Veldevik.Editor.Common;
using Veldevik.Editor.TypeScript;
using Veldevik.Scripter.Integration;
using Veldevik.Syntax;
using Veldevik.Syntax.Parsers.Generic;
using Veldevik.Syntax.Parsers.TextMate;
using Veldevik.Syntax.Parsers.TypeScript;

namespace Veldevik.Examples.WinForms
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Without arguments (as DemoExplorer's Run starts it): the sample beside the program, with a breakpoint.
            if (args.Length == 0)
                args = new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.py"), "--break", "9" };
            var files = new List<string>();
            var breakLines = new List<int>();
            bool start = false;
            string panel = null;
            string designed = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--break" && i + 1 < args.Length)
                    breakLines.Add(int.Parse(args[++i]));
                else if (args[i] == "--start")
                    start = true;
                else if (args[i] == "--panel" && i + 1 < args.Length)
                    panel = args[++i];
                else if (args[i] == "--designer" && i + 1 < args.Length)
                    designed = Path.GetFullPath(args[++i]);
                else
                    files.Add(Path.GetFullPath(args[i]));
            }

            if (designed != null)
            {
                Application.EnableVisualStyles();
                Application.Run(new FormDesignerWindow(designed));
                return 0;
            }

            if (files.Count == 0)
            {
                Console.Error.WriteLine("usage: WinFormsExample <file>... [--break <line>]... [--start] [--panel <Output|Breakpoints|CallStack|Locals|Watches|Threads|Errors>] | --designer <form>.cs");
                return 2;
            }

            // As in the console example, .py gets the Python parser and .cs the Roslyn parser (colouring,
            // folding and completion); a Generic scheme parser colours the languages it knows, and
            // TextMate grammars colour a few more.
            ScriptCodeEdit.Parsers[".py"] = typeof(Veldevik.Syntax.Parsers.Python.PythonParser);
            ScriptCodeEdit.Parsers[".cs"] = typeof(Veldevik.Syntax.Parsers.Roslyn.CsParser);
            ScriptCodeEdit.Parsers[".c"] = typeof(C_SchemeParser);
            ScriptCodeEdit.Parsers[".h"] = typeof(C_SchemeParser);
            ScriptCodeEdit.Parsers[".cpp"] = typeof(CBuilderParser);
            ScriptCodeEdit.Parsers[".js"] = typeof(JScriptParser);
            foreach (var extension in new[] { ".json", ".md", ".go", ".rs", ".rb", ".lua", ".java" })
                ScriptCodeEdit.Parsers[extension] = typeof(TextMateParser);
            // TypeScript's own parser (041), with the code explorer (079) beside the editors.
            ScriptCodeEdit.Parsers[".ts"] = typeof(TypeScriptParser);

            Application.EnableVisualStyles();
            Application.Run(new MainForm(files, breakLines, start, panel));
            return 0;
        }
    }

    internal class MainForm : Form
    {
        private readonly DebugCodeEditContainer editors;
        private readonly DebuggerPanelsTabControl panels = new DebuggerPanelsTabControl { Dock = DockStyle.Fill };
        private readonly DebuggerControlToolbar toolbar = new DebuggerControlToolbar();
        private readonly DebugMenu debugMenu = new DebugMenu();
        private readonly DebuggerUIController controller;
        private readonly IScriptDebuggerBase debugger;
        private readonly CodeExplorer codeExplorer = new CodeExplorer();
        private string explored;

        public MainForm(IList<string> files, IList<int> breakLines, bool start, string panel)
        {
            Text = "Veldevik WinForms example - " + Path.GetFileName(files[0]);
            Size = new Size(1000, 760);

            var editorTabs = new TabControl { Dock = DockStyle.Fill };
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 430 };
            split.Panel1.Controls.Add(editorTabs);
            if (files.Any(f => string.Equals(Path.GetExtension(f), ".ts", StringComparison.OrdinalIgnoreCase)))
            {
                codeExplorer.ExplorerTree = new TreeView { Dock = DockStyle.Right, Width = 240, HideSelection = false };
                codeExplorer.NavigateToNodeRequested += CodeExplorer_NavigateToNodeRequested;
                split.Panel1.Controls.Add(codeExplorer.ExplorerTree);
            }
            split.Panel2.Controls.Add(panels);

            var menu = new MenuStrip();
            var fileMenu = new ToolStripMenuItem("File");
            fileMenu.DropDownItems.Add("Exit", null, (s, e) => Close());
            menu.Items.Add(fileMenu);
            menu.Items.Add(debugMenu);

            Controls.Add(split);
            Controls.Add(toolbar);
            Controls.Add(menu);
            MainMenuStrip = menu;

            editors = new DebugCodeEditContainer(editorTabs);
            editors.EditorRequested += Editors_EditorRequested;
            controller = new DebuggerUIController(this, editors) { DebuggerPanels = panels };

            debugger = CreateDebugger(files[0]);
            if (debugger == null)
                panels.Output.CustomLog("No debugger for " + Path.GetExtension(files[0]) + " files; the editor only.\n");
            else
            {
                editors.Debugger = toolbar.Debugger = debugMenu.Debugger = panels.Debugger = controller.Debugger = debugger;
                debugger.DebuggerErrorOccured += (s, e) => BeginInvoke(new Action(() => panels.Output.CustomLog("Debugger error: " + e.Exception?.Message + "\n")));
            }

            foreach (var file in files)
                editors.TryActivateEditor(file);
            editors.TryActivateEditor(files[0]);

            if (debugger != null)
            {
                // As a click in the gutter would: the breakpoint goes to the debugger and its line is marked.
                foreach (int line in breakLines)
                {
                    debugger.Breakpoints.AddBreakpoint(files[0], line);
                    editors.TryGetEditorByFileName(files[0]).BreakpointStateChanged(
                        debugger.Breakpoints.Breakpoints.Last(b => b.LineNumber == line));
                }

                // Runs to the first breakpoint (the toolbar's Start stops on entry first).
                if (start)
                    Shown += (s, e) => debugger.StartDebugging(new Veldevik.Scripter.Debugger.Dap.DapStartDebuggingOptions { BreakOnStart = false });
            }

            if (panel != null)
                panels.FocusPanel((DebuggerPanelKinds)Enum.Parse(typeof(DebuggerPanelKinds), panel, true));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (debugger != null && debugger.State != DebuggerState.None)
                debugger.StopDebuggingAsync().Wait(5000);
            base.OnFormClosing(e);
        }

        private static IScriptDebuggerBase CreateDebugger(string file)
        {
            if (!string.Equals(Path.GetExtension(file), ".py", StringComparison.OrdinalIgnoreCase))
                return null;

            // Debian's interpreter carries debugpy; a python3 found first on PATH may not.
            if (File.Exists("/usr/bin/python3"))
                Veldevik.Common.Python.CodeEnvironment.PythonPath = "/usr/bin";

            var run = new Veldevik.Scripter.Debugger.Dap.ScriptRun();
            run.ScriptSource.FromScriptFile(file);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new Veldevik.Scripter.Debugger.Dap.Python.ScriptDebugger
            {
                ScriptRun = run,
                RedirectConsoleOutput = true,
                ServerPortNumber = port,
            };
        }

        private void Editors_EditorRequested(object sender, DebugEditRequestedEventArgs e)
        {
            if (!File.Exists(e.FileName))
                return;

            // The editor picks its parser by the file's extension (ScriptCodeEdit.Parsers).
            var edit = new DebugCodeEdit();
            edit.LoadFile(e.FileName);
            edit.AddToWatchClick += (s, a) => panels.Watches.AddWatch(a.Expression, true, true);
            e.DebugEdit = edit;

            // The explorer shows the .ts file parsed last.
            if (edit.Lexer is TypeScriptParser parser && codeExplorer.ExplorerTree != null)
            {
                string file = e.FileName;
                parser.Options |= SyntaxOptions.NotifyOnParse;
                parser.Notification += (s, a) =>
                {
                    if (a is SyntaxParserEventArgs)
                        BeginInvoke(new Action(async () => await codeExplorer.UpdateExplorerAsync(explored = file, TypeScriptProject.DefaultProject.Parser)));
                };
            }
        }

        private void CodeExplorer_NavigateToNodeRequested(object sender, NavigateToNodeRequestedEventArgs e)
        {
            if (CodeUtils.GetPosition(e.Node, explored, out Point point, TypeScriptProject.DefaultProject.Parser)
                && editors.TryActivateEditor(explored) is DebugCodeEdit edit)
            {
                edit.Position = point;
                edit.MakeVisible(point, true);
                edit.Focus();
            }
        }
    }
}

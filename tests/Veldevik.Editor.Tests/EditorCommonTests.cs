using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor.Common;
using Xunit;

namespace Veldevik.Editor.Tests
{
    public class EditorCommonTests
    {
        [Fact]
        public void NavigationHistoryBackAndForward()
        {
            var history = new NavigationHistory();
            history.SaveCurrentLocationToHistory(new Point(0, 1), "a.py", "first");
            history.SaveCurrentLocationToHistory(new Point(2, 5), "a.py", "second");
            history.SaveCurrentLocationToHistory(new Point(2, 5), "a.py", "second"); // repeat ignored
            var items = new ToolStrip().Items;
            var back = new ToolStripButton();
            var forward = new ToolStripButton();
            history.UpdateHistory(items, 0, back, forward);
            Assert.Equal(2, items.Count);
            Assert.True(back.Enabled);
            Assert.False(forward.Enabled);

            var pair = default(KeyValuePair<string, SymbolLocation>);
            int index = history.GetNextHistory(ref pair); // back to the older entry
            Assert.Equal(1, index);
            Assert.Equal(1, pair.Value.Line);
            history.UpdateHistory(items, index, back, forward);
            Assert.False(back.Enabled);
            Assert.True(forward.Enabled);
            Assert.Equal(0, history.GetPrevHistory(ref pair));
            Assert.Equal(5, pair.Value.Line);
        }

        [Fact]
        public void NavigationHistoryMenuShowsNewEntryInOtherFile()
        {
            var history = new NavigationHistory();
            var items = new ToolStrip().Items;
            var back = new ToolStripButton();
            var forward = new ToolStripButton();
            for (int i = 0; i < 14; i++)
            {
                history.SaveCurrentLocationToHistory(new Point(3, i), "a.py", "line" + i);
                history.UpdateHistory(items, 0, back, forward);
            }

            // Newest entry: another file at the same line and column as the menu's first item.
            history.SaveCurrentLocationToHistory(new Point(3, 13), "b.py", "other");
            history.UpdateHistory(items, 0, back, forward);
            Assert.Equal("b.py:13 - other", items[0].Text);
            Assert.True(((ToolStripMenuItem)items[0]).Checked);
        }

        [Fact]
        public void FindResultsListsFileRanges()
        {
            using (var results = new FindResults())
            {
                var ranges = new RangeList();
                ranges.Add(new FileRange(new Point(4, 9), new Point(7, 9), "/src/a.py", "  x = f(1)  "));
                ranges.Add(new Range(new Point(0, 0), new Point(1, 0))); // not a file range: left out
                results.AddFindResults(ranges);
                Assert.True(results.ResultsAvailable);
                var list = FindControls(results).OfType<ListView>().Single();
                Assert.Equal(new[] { "/src/a.py", "10", "x = f(1)" }, list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text));
                Assert.Equal(1, list.Items.Count);
            }
        }

        private class TestProject : Veldevik.Common.Projects.DotNet.DotNetProject
        {
            public override string DefaultExtension => "cs";
        }

        [Fact]
        public void DotNetProjectExplorerBuildsTree()
        {
            var project = new TestProject { ProjectFileName = "/p/App.csproj" };
            foreach (var f in new[] { "/p/Program.cs", "/p/Form1.Designer.cs", "/p/Form1.cs", "/p/Lib/Util.cs" })
                project.Files.Add(f);
            project.References.Add(new Veldevik.Common.Projects.DotNet.DotNetProject.AssemblyReference("System.Xml"));
            var explorer = new DotNetProjectExplorer { ExplorerTree = new TreeView() };
            explorer.UpdateExplorer(project);
            string Dump(TreeNodeCollection nodes, string indent) => string.Concat(nodes.Cast<TreeNode>().Select(n => indent + n.Text + "\n" + Dump(n.Nodes, indent + " ")));
            Assert.Equal("App\n Dependencies\n  References\n   System.Xml\n Lib\n  Util.cs\n Form1.cs\n  Form1\n  Form1.Designer.cs\n Program.cs\n",
                Dump(explorer.ExplorerTree.Nodes, ""));
        }

        private class PlainProject : Veldevik.Common.Projects.Project
        {
            public override string DefaultExtension => "py";
        }

        [Fact]
        public void DotNetProjectExplorerListsProjectOfOtherKind()
        {
            var project = new PlainProject { ProjectFileName = "/p/App.pyproj" };
            project.Files.Add("/p/main.py");
            project.Files.Add("/p/Lib/util.py");
            var explorer = new DotNetProjectExplorer { ExplorerTree = new TreeView() };
            explorer.UpdateExplorer(project);
            string Dump(TreeNodeCollection nodes, string indent) => string.Concat(nodes.Cast<TreeNode>().Select(n => indent + n.Text + "\n" + Dump(n.Nodes, indent + " ")));
            Assert.Equal("App\n Dependencies\n Lib\n  util.py\n main.py\n", Dump(explorer.ExplorerTree.Nodes, ""));
        }

        [Fact]
        public void NewProjectDialogKeepsGivenNameAndType()
        {
            var data = new Veldevik.Common.Projects.ProjectCreationData("C#", "ConsoleApp", "MyTool", string.Empty, string.Empty, string.Empty);
            using (var dlg = new DlgNewProject(data, ProjectTypes.SupportedLanguages, ProjectTypes.SupportedProjectTypes))
            {
                dlg.Show();
                var result = dlg.ProjectData;
                dlg.Close();
                Assert.Equal(new[] { "ConsoleApp", "MyTool" }, new[] { result.ProjectType, result.ProjectName });
            }
        }

        [Fact]
        public void ScriptCodeEditPicksParserByExtension()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "editor-test.py");
            System.IO.File.WriteAllText(file, "def f():\n    return 1\n");
            ScriptCodeEdit.Parsers[".py"] = typeof(Veldevik.Syntax.Parsers.Generic.Python_SchemeParser);
            using (var edit = new ScriptCodeEdit())
            {
                int parserChanges = 0;
                edit.ParserChanged += (s, e) => parserChanges++;
                edit.LoadFile(file);
                Assert.IsType<Veldevik.Syntax.Parsers.Generic.Python_SchemeParser>(edit.Lexer);
                Assert.Equal(1, parserChanges);
                Assert.Equal("    return 1", edit.GetLine(1));
                edit.Position = new Point(4, 1);
                edit.Delete();
                Assert.Equal(new[] { "Ln 2  Col 5", StringConsts.StatusModified }, new[] { edit.Status.Position, edit.Status.Modified });
                edit.Undo();
                Assert.Equal(string.Empty, edit.Status.Modified);
            }
        }

        [Fact]
        public void ScriptCodeEditRaisesTextChangedOnEditsOnly()
        {
            using (var edit = new ScriptCodeEdit())
            {
                int textChanges = 0;
                edit.TextChanged += (s, e) => textChanges++;
                edit.Selection.SelectAll();
                Assert.Equal(0, textChanges);
                edit.Selection.InsertText("x = 1");
                Assert.NotEqual(0, textChanges);
            }
        }

        [Fact]
        public void ScriptCodeEditColoursTextMateFile()
        {
            // As the WinForms example opens a .json file: under Mono Oniguruma's linux-x64 native must load.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "editor-test.json");
            System.IO.File.WriteAllText(file, "{\n  \"name\": 1\n}\n");
            ScriptCodeEdit.Parsers[".json"] = typeof(Veldevik.Syntax.Parsers.TextMate.TextMateParser);
            using (var edit = new ScriptCodeEdit())
            {
                edit.LoadFile(file);
                var line = edit.Source.GetColorData(1);
                Assert.NotEqual(0, line[2].Data);
                Assert.NotEqual(0, line[10].Data);
                Assert.NotEqual(line[2].Data, line[10].Data);
            }
        }

        private static IEnumerable<Control> FindControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var inner in FindControls(c))
                    yield return inner;
            }
        }
    }
}

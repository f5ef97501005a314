using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Lsp.Java;
using Veldevik.Syntax.Parsers.Lsp.Java.Embedded;
using Veldevik.Syntax.Parsers.Lsp.Lua;
using Veldevik.Syntax.Parsers.Lsp.Python.Embedded;
using Veldevik.Syntax.Parsers.Lsp.Xml.Embedded;
using Xunit;

namespace Veldevik.Syntax.Parsers.Lsp.Tests
{
    /// <summary>
    /// Each language parser with the stand-in server its locator starts: diagnostics, completion,
    /// hover, definition, references and folding of a small sample.
    /// </summary>
    public class LspLanguageTests
    {
        internal static string Servers(string name) => Path.Combine(AppContext.BaseDirectory, "servers", name);

        /// <summary>
        /// Gives the parser its text, then the file (written to a new temporary folder), so that
        /// diagnostics the server publishes at once find the text.
        /// </summary>
        internal static void Open(LspParser parser, string name, string text)
        {
            string fileName = Path.Combine(Path.GetTempPath(), "veldevik-lsp-" + Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, text);
            parser.Strings = new StringList(StringList.SplitLines(text));
            parser.FileName = fileName;
        }

        /// <summary>
        /// Runs the jobs on a sample whose word "square" is declared at <paramref name="declaration"/>
        /// and used at <paramref name="use"/>, with the error <paramref name="description"/> (a '(' left open) on line
        /// <paramref name="openLine"/> and a fold from line 0 to <paramref name="foldEnd"/>.
        /// </summary>
        internal static async Task CheckJobs(LspParser parser, string name, string text, Point declaration, Point use, int openLine, int foldEnd, string description = "'(' is not closed.")
        {
            Open(parser, name, text);
            try
            {
                var error = LspTestHelpers.WaitForError(parser, x => x.Description == description);
                Assert.Equal(openLine, error.Range.StartPoint.Y);

                var members = (IListMembers)(await LspTestHelpers.Complete(parser, CodeCompletionType.ListMembers, new Point(use.X + 2, use.Y))).Provider;
                Assert.Contains(members.Cast<IListMember>(), x => x.Name == "square");

                var hover = (QuickInfo)(await LspTestHelpers.Complete(parser, CodeCompletionType.QuickInfo, use)).Provider;
                Assert.Contains("2 occurrence(s), first on line " + (declaration.Y + 1), hover.Text);

                var found = await parser.FindDeclarationAsync(use);
                Assert.Equal((parser.FileName, declaration.Y, declaration.X), (found.FileName, found.Line, found.Column));

                var references = new RangeList();
                Assert.Equal(2, await parser.FindReferencesAsync(use, references, true));
                Assert.Equal(new[] { declaration.Y, use.Y }, references.Select(x => x.StartPoint.Y).OrderBy(x => x));

                var ranges = LspTestHelpers.WaitForNotification<OutliningEventArgs>(parser, () => parser.Outline()).Ranges;
                Assert.Contains(ranges, x => x.StartPoint.Y == 0 && x.EndPoint.Y == foldEnd);
            }
            finally
            {
                LspTestHelpers.Close(parser);
            }
        }

        [Fact]
        public async Task JavaThroughJdtlsLauncherJar()
        {
            var parser = new JavaParser();
            parser.Workspace.ServerDeploymentOptions.ApplicationDefinedServerDirectory = Servers("jdtls");
            await CheckJobs(parser, "Sample.java", JavaSample, new Point(8, 1), new Point(17, 4), 5, 6);
        }

        internal const string JavaSample = "class Sample {\n    int square(int value) {\n        return value * value;\n    }\n    int result = square(3);\n    int broken = (1;\n}\n";

        [Fact]
        public async Task JavaEmbeddedDeploysJdtBundle()
        {
            await CheckEmbedded(new JavaParserEmbedded(), x => JavaParserEmbedded.IsServerDeployed(x), x => JavaParserEmbedded.DeployServer(null, x), "Sample.java", JavaSample);
        }

        [Fact]
        public async Task LuaThroughLuaLanguageServerLauncher()
        {
            var parser = new LuaParser();
            parser.Workspace.ServerDeploymentOptions.ApplicationDefinedServerDirectory = Servers("lua");
            await CheckJobs(parser, "sample.lua",
                "local function square(value)\n  return value * value\nend\nlocal result = square(3)\nprint(result, (1)\n",
                new Point(15, 0), new Point(15, 3), 4, 1);
        }

        /// <summary>Styles of one line and the lexer state it hands to the next.</summary>
        internal static (byte[] Styles, int State) Colour(SyntaxParser parser, string line, int state = 0)
        {
            var data = new StringItemInfo[line.Length];
            state = parser.ParseText(state, 0, line, ref data);
            return (data.Select(x => x.Data).ToArray(), state);
        }

        [Fact]
        public void TokenizersColourOperatorsAndCloseCommentsAndEscapedStrings()
        {
            // Java: a single '>' and '>=' are symbols, like '<'.
            var java = new JavaParser();
            byte lessThan = Colour(java, "a < b").Styles[2];
            Assert.Equal(lessThan, Colour(java, "a > b").Styles[2]);
            Assert.Equal(lessThan, Colour(java, "a >= b").Styles[2]);

            // Lua: a block comment closed on its own line, and a string with an escaped quote, end
            // there, and the code after them keeps its own colour.
            var lua = new LuaParser();
            var (code, _) = Colour(lua, "x y");
            var (comment, state) = Colour(lua, "--[[--]] y");
            Assert.Equal((code[2], 0), (comment[9], state));
            var (text, stringState) = Colour(lua, "\"a\\\"b\" y");
            Assert.Equal((code[2], 0), (text[7], stringState));
        }

        [Fact]
        public void LuaNotifiesOncePerDocumentUpdate()
        {
            // LuaParser's filter: of the publishes after one document update only the first notifies.
            var parser = new LuaParser();
            parser.Workspace.ServerDeploymentOptions.ApplicationDefinedServerDirectory = Servers("lua");
            int notified = 0;
            parser.Notification += (s, e) => Interlocked.Add(ref notified, e is SyntaxParserEventArgs { IsAsync: true } ? 1 : 0);
            LspTestHelpers.Open(parser, "filter.lua", "print((1)\n");
            try
            {
                LspTestHelpers.WaitForError(parser, x => true);
                Thread.Sleep(1000);
                notified = 0;
                parser.ReparseText();
                parser.Workspace.PublishDiagnosticsToParser(parser);
                Thread.Sleep(1000);
                Assert.Equal(1, notified);
            }
            finally
            {
                LspTestHelpers.Close(parser);
            }
        }

        // In xml a bracket in the text is no syntax; the mismatched end tag is the error.
        internal const string XmlSample = "<root>\n  <square size=\"3\"/>\n  <use>square (1</usa>\n</root>\n";

        internal const string XmlError = "Unmatched '</usa>'.";

        [Fact]
        public async Task XmlThroughLemminxJar()
        {
            var parser = new Xml.XmlParser();
            parser.Workspace.ServerDeploymentOptions.ApplicationDefinedServerDirectory = Servers("lemminx");
            await CheckJobs(parser, "sample.xml", XmlSample, new Point(3, 1), new Point(8, 2), 2, 3, XmlError);
        }

        [Fact]
        public void XmlFormatsByElements()
        {
            var parser = new Xml.XmlParser();
            parser.Workspace.ServerDeploymentOptions.ApplicationDefinedServerDirectory = Servers("lemminx");
            LspTestHelpers.Open(parser, "format.xml", "<root>\n<use>square (1</use>\n<b/>\n</root>\n");
            try
            {
                Point start = Point.Empty, end = new Point(7, 3);
                var changes = LspTestHelpers.WaitForNotification<TextChangesEventArgs>(parser, () => parser.SmartFormat(ref start, ref end, true, 4, false, null)).Changes;
                Assert.Equal(new[] { (1, "    "), (2, "    ") }, changes.Select(x => (x.StartPt.Y, x.Text)));
            }
            finally
            {
                LspTestHelpers.Close(parser);
            }
        }

        /// <summary>
        /// An embedded parser deploys its bundle to the target directory, then starts the server from there.
        /// </summary>
        internal static async Task CheckEmbedded(LspParser parser, Func<string, bool> isDeployed, Action<string> deploy, string name, string text, string error = "'(' is not closed.")
        {
            string root = Path.Combine(Path.GetTempPath(), "veldevik-bundle-" + Guid.NewGuid().ToString("N"));
            try
            {
                Assert.False(isDeployed(root));
                deploy(root);
                Assert.True(isDeployed(root));
                parser.Workspace.ServerDeploymentOptions.EmbeddedDeploymentTargetDirectory = root;
                Open(parser, name, text);
                await Task.Run(() => LspTestHelpers.WaitForError(parser, x => x.Description == error));
            }
            finally
            {
                LspTestHelpers.Close(parser);
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task XmlEmbeddedDeploysLemminxBundle()
        {
            await CheckEmbedded(new XmlParserEmbedded(), x => XmlParserEmbedded.IsServerDeployed(x), x => XmlParserEmbedded.DeployServer(null, x), "sample.xml", XmlSample, XmlError);
        }

        [Fact]
        public async Task PythonEmbeddedDeploysPylsBundle()
        {
            // The workspace's UseIfAvailable mode starts the deployed bundle's pyls (Debian's pylsp).
            await CheckEmbedded(new PythonParserEmbedded(), x => PythonParserEmbedded.IsServerDeployed(x), x => PythonParserEmbedded.DeployServer(null, x),
                "sample.py", "import os\nundefined_name\n", "undefined name 'undefined_name'");
        }
    }
}

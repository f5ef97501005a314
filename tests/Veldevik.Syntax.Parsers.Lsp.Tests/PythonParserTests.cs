using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Lsp.Python;
using Xunit;

namespace Veldevik.Syntax.Parsers.Lsp.Tests
{
    /// <summary>
    /// One PythonParser on a sample file, talking to Debian's pylsp.
    /// </summary>
    public sealed class PythonSample : IDisposable
    {
        public const string Source =
            "import os\n\n\ndef square(value):\n    return value * value\n\n\n" +
            "result = square(3)\nprint(os.path.join(\"a\", \"b\"), result)\nundefined_name\n";

        public PythonSample()
        {
            Parser = LspTestHelpers.Open(new PythonParser(), "sample.py", Source);
        }

        public PythonParser Parser { get; }

        public void Dispose()
        {
            LspTestHelpers.Close(Parser);
        }
    }

    public class PythonParserTests : IClassFixture<PythonSample>
    {
        private static readonly Point SquareCall = new Point(10, 7);
        private readonly PythonParser parser;

        public PythonParserTests(PythonSample sample)
        {
            parser = sample.Parser;
        }

        [Fact]
        public void PublishesServerDiagnosticsAsSyntaxErrors()
        {
            var error = LspTestHelpers.WaitForError(parser, x => x.Description == "undefined name 'undefined_name'");
            Assert.Equal(new Point(0, 9), error.Range.StartPoint);
            Assert.Equal(SyntaxErrorType.Error, error.ErrorType);
        }

        [Fact]
        public async Task CompletesHoversAndShowsParameters()
        {
            var members = (IListMembers)(await LspTestHelpers.Complete(parser, CodeCompletionType.ListMembers, new Point(12, 7))).Provider;
            Assert.Contains(members.Cast<IListMember>(), x => x.Name.StartsWith("square"));

            var hover = (QuickInfo)(await LspTestHelpers.Complete(parser, CodeCompletionType.QuickInfo, SquareCall)).Provider;
            Assert.Contains("square(value)", hover.Text);

            var parameters = (IListMembers)(await LspTestHelpers.Complete(parser, CodeCompletionType.ParameterInfo, new Point(16, 7))).Provider;
            Assert.Contains("value", parameters.Cast<IListMember>().Single().Name);
        }

        [Fact]
        public async Task FindsDeclarationAndReferences()
        {
            var declaration = await parser.FindDeclarationAsync(SquareCall);
            Assert.Equal((parser.FileName, 3, 4), (declaration.FileName, declaration.Line, declaration.Column));

            var all = new RangeList();
            Assert.Equal(2, await parser.FindReferencesAsync(SquareCall, all, true));
            Assert.Equal(new[] { 3, 7 }, all.Select(x => x.StartPoint.Y).OrderBy(x => x));
            Assert.All(all, x => Assert.Equal("sample.py", Path.GetFileName(((IFileRange)x).FileName)));

            var inDocument = new RangeList();
            Assert.Equal(2, await parser.FindReferencesAsync(SquareCall, inDocument, false));
        }

        [Fact]
        public void OutlinesFoldingRanges()
        {
            var ranges = LspTestHelpers.WaitForNotification<OutliningEventArgs>(parser, () => parser.Outline()).Ranges;
            Assert.Contains(ranges, x => x.StartPoint.Y == 3 && x.EndPoint.Y == 4);
        }
    }

    public class PythonServerTests
    {
        [Fact]
        public void TokenizerColoursEscapedQuotesByteLiteralsAndDocstrings()
        {
            var parser = new PythonParser();
            (byte[] Styles, int State) Colour(string line, int state = 0)
            {
                var data = new StringItemInfo[line.Length];
                state = parser.ParseText(state, 0, line, ref data);
                return (data.Select(x => x.Data).ToArray(), state);
            }

            byte name = Colour("x").Styles[0], text = Colour("\"a\"").Styles[0];
            // An escaped quote stays inside the string, so the name after it is code.
            Assert.Equal((name, 0), (Colour("\"a\\\"b\" + x").Styles[9], Colour("\"a\\\"b\" + x").State));
            // A plain string after a byte literal is a text string again.
            Assert.Equal(text, Colour("b\"a\" + \"b\"").Styles[7]);
            // Quotes that open a docstring at the end of the line carry it on to the next line.
            var (_, state) = Colour("    \"\"\"");
            Assert.Equal(text, Colour("docs", state).Styles[0]);
            // So do triple single quotes, until the same three quotes close it.
            state = Colour("x = '''a").State;
            Assert.Equal((text, state), (Colour("b \"\"\" c", state).Styles[4], Colour("b \"\"\" c", state).State));
            Assert.Equal((name, 0), (Colour("b ''' + y", state).Styles[8], Colour("b ''' + y", state).State));
        }

        [Fact]
        public void CodeStyleDiagnosticsAreFilteredUnlessEnabled()
        {
            var parser = new PythonParser();
            try
            {
                LspTestHelpers.Open(parser, "style.py", "import os\ndef f():\n    return os\n");
                parser.Workspace.CodeStyleChecksEnabled = true;

                // E302 (two blank lines expected) is turned into an empty error while code style
                // warnings are off.
                LspTestHelpers.WaitForError(parser, x => x.ErrorCode == null && x.Description == null);
                Assert.DoesNotContain(LspTestHelpers.Errors(parser), x => x.ErrorCode == "E302");

                parser.CodeStyleWarningsEnabled = true;
                Assert.Contains(LspTestHelpers.Errors(parser), x => x.ErrorCode == "E302" && x.ErrorType == SyntaxErrorType.Warning);
            }
            finally
            {
                LspTestHelpers.Close(parser);
            }
        }

        [Fact]
        public void LocatorFollowsDeploymentMode()
        {
            var locator = new PythonServerLocator();
            var options = new ServerDeploymentOptions(() => false) { Mode = ServerDeploymentMode.System };
            Assert.Equal(CommandLinePathResolver.TryGetFullPathForCommand("pylsp"), locator.GetServerStartInfo(options).FileName);

            options.Mode = ServerDeploymentMode.Embedded;
            Assert.Throws<NotSupportedException>(() => locator.GetServerStartInfo(options));

            options.Mode = ServerDeploymentMode.ApplicationDefined;
            Assert.Throws<InvalidOperationException>(() => locator.GetServerStartInfo(options));
            options.ApplicationDefinedServerDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.Throws<DirectoryNotFoundException>(() => locator.GetServerStartInfo(options));
            options.ApplicationDefinedServerDirectory = Path.GetTempPath();
            Assert.Throws<FileNotFoundException>(() => locator.GetServerStartInfo(options));
            options.ApplicationDefinedServerDirectory = Path.GetDirectoryName(CommandLinePathResolver.TryGetFullPathForCommand("pylsp"));
            Assert.Equal("pylsp", Path.GetFileName(locator.GetServerStartInfo(options).FileName));

            // Once connected, the options can no longer change.
            var connected = new ServerDeploymentOptions(() => true);
            Assert.ThrowsAny<Exception>(() => connected.Mode = ServerDeploymentMode.System);
        }
    }
}

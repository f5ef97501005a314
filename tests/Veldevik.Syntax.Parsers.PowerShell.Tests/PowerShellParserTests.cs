using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Lsp;
using Veldevik.Syntax.Parsers.Lsp.PowerShell;
using Veldevik.Syntax.Parsers.Lsp.PowerShell.Embedded;
using Veldevik.Syntax.Parsers.Lsp.Tests;
using Xunit;

namespace Veldevik.Syntax.Parsers.PowerShell.Tests
{
    /// <summary>
    /// The PowerShell parsers with the server their workspace starts: pwsh runs the bundle's
    /// Start-EditorServices.ps1, which reports the named pipe in the session file.
    /// </summary>
    public class PowerShellParserTests
    {
        private const string Sample = "function Get-Square($value) {\n    return $value * $value\n}\n$result = Get-Square (3\n";

        private static void Open(LspParser parser, string text)
        {
            string fileName = Path.Combine(Path.GetTempPath(), "veldevik-lsp-" + Guid.NewGuid().ToString("N"), "sample.ps1");
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, text);
            parser.Strings = new StringList(StringList.SplitLines(text));
            parser.FileName = fileName;
        }

        [Fact]
        public async Task Ps1ThroughStartEditorServicesUnderPwsh()
        {
            var parser = new PowerShellParser();
            parser.Workspace.ServerDeploymentOptions.ApplicationDefinedServerDirectory = Path.Combine(AppContext.BaseDirectory, "servers", "pses");
            Open(parser, Sample);
            try
            {
                var error = await Task.Run(() => LspTestHelpers.WaitForError(parser, x => x.Description == "'(' is not closed."));
                Assert.Equal(new Point(21, 3), error.Range.StartPoint);

                var members = (IListMembers)(await LspTestHelpers.Complete(parser, CodeCompletionType.ListMembers, new Point(15, 3))).Provider;
                Assert.Contains(members.Cast<IListMember>(), x => x.Name == "Get-Square");

                // The server ends the function's range a line early; the parser moves it back to its '}'.
                var ranges = LspTestHelpers.WaitForNotification<OutliningEventArgs>(parser, () => parser.Outline()).Ranges;
                Assert.Contains(ranges, x => x.StartPoint.Y == 0 && x.EndPoint.Y == 2);
            }
            finally
            {
                LspTestHelpers.Close(parser);
            }
        }

        private static byte[] Colours(PowerShellTokenizer tokenizer, int line, int length)
        {
            var colorData = new StringItemInfo[length];
            tokenizer.ParseText(line, ref colorData);
            return colorData.Select(x => x.Data).ToArray();
        }

        [Fact]
        public void TokenizerKeepsColoursThroughEdits()
        {
            var tokenizer = new PowerShellTokenizer(null);
            tokenizer.ReparseSyntax("$a = 1 <# one\ntwo #>\n$b = 2\n$c = 3");

            // Typing inside, then before, a comment running on to the next line (its span reaches
            // the end of the line) keeps it coloured (style 3 + 1) after the shift.
            tokenizer.PositionChanged(10, 0, 1, 0, 'z');
            tokenizer.PositionChanged(0, 0, 1, 0, 'x');
            var line = Colours(tokenizer, 0, 16);
            Assert.Equal(new byte[] { 0, 1, 1 }, line[..3]);
            Assert.All(line[8..], x => Assert.Equal(4, x));

            // Joining lines 1 and 2 moves the last line's variable (style 0 + 1) up to line 2.
            tokenizer.PositionChanged(6, 1, 6, -1, '\0');
            Assert.Equal(new byte[] { 1, 1, 0 }, Colours(tokenizer, 2, 3));
        }

        [Fact]
        public async Task EmbeddedDeploysBundleThenStartsIt()
        {
            string root = Path.Combine(Path.GetTempPath(), "veldevik-bundle-" + Guid.NewGuid().ToString("N"));
            var parser = new PowerShellParserEmbedded();
            try
            {
                Assert.False(PowerShellParserEmbedded.IsServerDeployed(root));
                PowerShellParserEmbedded.DeployServer(null, root);
                Assert.True(PowerShellParserEmbedded.IsServerDeployed(root));
                parser.Workspace.ServerDeploymentOptions.EmbeddedDeploymentTargetDirectory = root;
                Open(parser, Sample);
                await Task.Run(() => LspTestHelpers.WaitForError(parser, x => x.Description == "'(' is not closed."));
            }
            finally
            {
                LspTestHelpers.Close(parser);
                Directory.Delete(root, true);
            }
        }
    }
}

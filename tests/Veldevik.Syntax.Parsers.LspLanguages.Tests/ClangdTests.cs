using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Lsp.Clangd;
using Xunit;

namespace Veldevik.Syntax.Parsers.Lsp.Tests
{
    /// <summary>
    /// The C and C++ parsers with Debian's clangd.
    /// </summary>
    public class ClangdTests
    {
        internal const string CSample = "#include <stdio.h>\n\nint square(int value)\n{\n    return value * value;\n}\n\nint main(void)\n{\n" +
            "    int result = square(3);\n    result == 3;\n    printf(\"%d\\n\", result);\n    return undefined_name;\n}\n";

        [Fact]
        public async Task CThroughClangd()
        {
            var parser = new CParser();
            LspLanguageTests.Open(parser, "sample.c", CSample);
            try
            {
                // Errors and warnings keep the server's severity (CParser filters none out).
                var error = LspTestHelpers.WaitForError(parser, x => x.Description == "Use of undeclared identifier 'undefined_name'");
                Assert.Equal((12, SyntaxErrorType.Error), (error.Range.StartPoint.Y, error.ErrorType));
                Assert.Contains(LspTestHelpers.Errors(parser), x => x.Range.StartPoint.Y == 10 && x.ErrorType == SyntaxErrorType.Warning);

                var members = (IListMembers)(await LspTestHelpers.Complete(parser, CodeCompletionType.ListMembers, new Point(19, 9))).Provider;
                Assert.Contains(members.Cast<IListMember>(), x => x.Name == "square");

                // The C tokenizer folds the two function bodies.
                parser.ReparseText();
                var ranges = new List<IRange>();
                parser.Outline(ranges);
                Assert.Equal(new[] { (3, 5), (8, 13) }, ranges.Select(x => (x.StartPoint.Y, x.EndPoint.Y)));

                // A second parser of the same workspace given the file name before its text takes
                // the diagnostics the server has already published without failing.
                var second = new CParser { WorkspaceScope = parser.WorkspaceScope };
                second.FileName = parser.FileName;
                Assert.Contains(LspTestHelpers.Errors(second), x => x.Description == error.Description);
                second.Dispose();
            }
            finally
            {
                LspTestHelpers.Close(parser);
            }
        }

        [Fact]
        public async Task CppWithCompileCommandsFromProject()
        {
            // square.h lies in an include directory only the project's compile_commands.json names; the
            // source file is in a directory below it.
            string include = Path.Combine(Path.GetTempPath(), "veldevik-include-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(include);
            File.WriteAllText(Path.Combine(include, "square.h"), "namespace math { int square(int value); }\n");
            var parser = new CPlusPlusParser();
            var project = new CProject { IncludeDirectories = { include } };
            parser.Workspace.Project = project;
            try
            {
                const string text = "#include \"square.h\"\n\nint main()\n{\n    int result = math::square(3);\n    return result + undefined_value;\n}\n";
                string fileName = Path.Combine(include, "src", "sample.cpp");
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                File.WriteAllText(fileName, text);
                project.SourceFiles.Add(fileName);
                parser.Strings = new StringList(StringList.SplitLines(text));
                parser.FileName = fileName;

                LspTestHelpers.WaitForError(parser, x => x.Description.StartsWith("Use of undeclared identifier 'undefined_value'"));
                Assert.DoesNotContain(LspTestHelpers.Errors(parser), x => x.Description.Contains("not found"));

                var members = (IListMembers)(await LspTestHelpers.Complete(parser, CodeCompletionType.ListMembers, new Point(25, 4))).Provider;
                Assert.Contains(members.Cast<IListMember>(), x => x.Name == "square");
            }
            finally
            {
                parser.Dispose();
                Directory.Delete(include, true);
            }
        }

        [Fact]
        public void LocatorUsesSystemClangdWhenNoneIsEmbedded()
        {
            var workspace = new CWorkspace { Project = new CProject { SourceFiles = { "/src/a.cpp" }, IncludeDirectories = { "/inc" } } };
            var files = new CompileCommandsFileManager(workspace);
            var locator = new ClangdServerLocator(workspace, files);
            try
            {
                var options = new ServerDeploymentOptions(() => false) { Mode = ServerDeploymentMode.UseIfAvailable };
                var start = locator.GetServerStartInfo(options);
                Assert.Equal(CommandLinePathResolver.TryGetFullPathForCommand("clangd"), start.FileName);
                Assert.Equal("--completion-style=bundled --limit-results=0 --compile-commands-dir=\"" + files.GetCompileCommandsDirectory() + "\"", start.Arguments);

                string json = File.ReadAllText(Path.Combine(files.GetCompileCommandsDirectory(), "compile_commands.json"));
                var entry = JsonDocument.Parse(json).RootElement.EnumerateArray().Single();
                Assert.Equal("/src/a.cpp", entry.GetProperty("file").GetString());
                Assert.Contains("-I \"/inc\"", entry.GetProperty("command").GetString());
            }
            finally
            {
                files.Dispose();
            }
        }
    }
}

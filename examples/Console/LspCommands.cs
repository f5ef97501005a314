/*
 * LSP command: `lsp <file> <line> <col>` opens a file with the LSP parser its extension names and
 * prints what the language server computed: the diagnostics, the completion at the position,
 * signature help, hover, definition, references, folding (the server's, or else the parser's own
 * outline) and the formatting edits of the whole file where the server offers formatting.
 * .c/.h and .cpp/.cc/.cxx/.hpp: clangd; .py: pylsp; .java, .xml, .lua and .ps1: jdtls, lemminx,
 * lua-language-server and PowerShell Editor Services, here the stand-in language server, started
 * from the layouts jdtls/, lemminx/, lua/ and pses/ of --servers <dir> (by default the servers
 * folder beside the program).
 * --embedded takes the Embedded parser (.py, .java, .xml, .ps1): its bundle is deployed to a temporary
 * folder, then started from there. Lines and columns are 1-based.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Lsp;
using Veldevik.Syntax.Parsers.Lsp.Clangd;
using Veldevik.Syntax.Parsers.Lsp.Java;
using Veldevik.Syntax.Parsers.Lsp.Java.Embedded;
using Veldevik.Syntax.Parsers.Lsp.Lua;
using Veldevik.Syntax.Parsers.Lsp.PowerShell;
using Veldevik.Syntax.Parsers.Lsp.PowerShell.Embedded;
using Veldevik.Syntax.Parsers.Lsp.Python.Embedded;
using Veldevik.Syntax.Parsers.Lsp.Xml.Embedded;
using LspPythonParser = Veldevik.Syntax.Parsers.Lsp.Python.PythonParser;
using LspXmlParser = Veldevik.Syntax.Parsers.Lsp.Xml.XmlParser;

namespace Veldevik.Examples.Console
{
    public static partial class Program
    {
        private static readonly TimeSpan LspTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The LSP parser of each extension, given the stand-in layouts folder: the one place a
        /// language joins the lsp command.
        /// </summary>
        private static readonly Dictionary<string, Func<string, LspParser>> LspParsers = new Dictionary<string, Func<string, LspParser>>(StringComparer.OrdinalIgnoreCase)
        {
            [".c"] = servers => new CParser(),
            [".h"] = servers => new CParser(),
            [".cpp"] = servers => new CPlusPlusParser(),
            [".cc"] = servers => new CPlusPlusParser(),
            [".cxx"] = servers => new CPlusPlusParser(),
            [".hpp"] = servers => new CPlusPlusParser(),
            [".py"] = servers => new LspPythonParser(),
            [".java"] = servers => InServerLayout(new JavaParser(), servers, "jdtls"),
            [".xml"] = servers => InServerLayout(new LspXmlParser(), servers, "lemminx"),
            [".lua"] = servers => InServerLayout(new LuaParser(), servers, "lua"),
            [".ps1"] = servers => InServerLayout(new PowerShellParser(), servers, "pses"),
        };

        /// <summary>
        /// The Embedded parser of each extension, given the folder its bundle is deployed to.
        /// </summary>
        private static readonly Dictionary<string, Func<string, LspParser>> LspEmbeddedParsers = new Dictionary<string, Func<string, LspParser>>(StringComparer.OrdinalIgnoreCase)
        {
            [".py"] = root => Deployed(new PythonParserEmbedded(), root, () => PythonParserEmbedded.DeployServer(null, root)),
            [".java"] = root => Deployed(new JavaParserEmbedded(), root, () => JavaParserEmbedded.DeployServer(null, root)),
            [".xml"] = root => Deployed(new XmlParserEmbedded(), root, () => XmlParserEmbedded.DeployServer(null, root)),
            [".ps1"] = root => Deployed(new PowerShellParserEmbedded(), root, () => PowerShellParserEmbedded.DeployServer(null, root)),
        };

        [Command("lsp", "<file> <line> <col> [--embedded] [--servers <dir>]: diagnostics, completion, signature help, hover, definition, references, folding and formatting from the file's language server")]
        private static int Lsp(string[] args)
        {
            string file = Path.GetFullPath(Arg(args, 0, "<file>"));
            string extension = Path.GetExtension(file);
            int i = Array.IndexOf(args, "--servers");
            string servers = i >= 0 ? Path.GetFullPath(Arg(args, i + 1, "--servers value")) : Path.Combine(AppContext.BaseDirectory, "servers");
            bool embedded = args.Contains("--embedded");
            var parsers = embedded ? LspEmbeddedParsers : LspParsers;
            if (!parsers.TryGetValue(extension, out var create))
                throw new UsageException("no " + (embedded ? "embedded " : string.Empty) + "LSP parser for " + extension + " (" + string.Join(", ", parsers.Keys) + ")");

            LspParser parser = create(embedded ? Path.Combine(Path.GetTempPath(), "veldevik-console-bundles") : servers);
            var notifications = new BlockingCollection<EventArgs>();
            parser.Notification += (s, e) => notifications.Add(e);
            try
            {
                string text = File.ReadAllText(file);
                parser.Strings = new StringList(StringList.SplitLines(text));
                parser.FileName = file;
                var client = parser.Workspace.LanguageClient;
                if (client == null)
                {
                    System.Console.WriteLine("The language server could not be started.");
                    return 1;
                }

                var capabilities = client.ServerSettings?.Capabilities;
                int line = Math.Max(0, Math.Min(int.Parse(Arg(args, 1, "<line>")) - 1, parser.Strings.Count - 1));
                int col = Math.Max(0, Math.Min(int.Parse(Arg(args, 2, "<col>")) - 1, parser.Strings[line].Length));
                var position = new Point(col, line);
                System.Console.WriteLine("# {0} ({1}, {2}) at {3}:{4}", Path.GetFileName(file), parser.GetType().Name, client.ServerSettings?.ServerInfo?.Name ?? "server", line + 1, col + 1);

                // Diagnostics: published by the server after it has read the text.
                WaitForNotification<SyntaxParserEventArgs>(notifications, x => x.IsAsync);
                var errors = new List<ISyntaxError>();
                parser.GetSyntaxErrors(errors);
                System.Console.WriteLine("diagnostics: {0}", errors.Count);
                foreach (var error in errors)
                    System.Console.WriteLine("  {0} {1}:{2}: {3}", error.ErrorType, error.Range.StartPoint.Y + 1, error.Range.StartPoint.X + 1, error.Description);

                var members = LspComplete(parser, CodeCompletionType.ListMembers, position) as IListMembers;
                System.Console.WriteLine("completion: {0}", members?.Count ?? 0);
                foreach (var member in (members?.Cast<IListMember>() ?? Enumerable.Empty<IListMember>()).Take(20))
                    System.Console.WriteLine("  {0}", member.Name);
                if (members != null && members.Count > 20)
                    System.Console.WriteLine("  ... {0} more", members.Count - 20);

                var signatures = LspComplete(parser, CodeCompletionType.ParameterInfo, position) as IListMembers;
                System.Console.WriteLine("signature help: {0}", signatures?.Count ?? 0);
                foreach (var member in signatures?.Cast<IListMember>() ?? Enumerable.Empty<IListMember>())
                    System.Console.WriteLine("  {0}", member.Name);

                var hover = LspComplete(parser, CodeCompletionType.QuickInfo, position) as QuickInfo;
                System.Console.WriteLine("hover: {0}", hover?.Text?.Replace("\r\n", "\n").Trim() ?? "(none)");

                var declaration = parser.FindDeclarationAsync(position).GetAwaiter().GetResult();
                System.Console.WriteLine("definition: {0}", declaration == null ? "(none)" : declaration.FileName + ":" + (declaration.Line + 1) + ":" + (declaration.Column + 1));

                var references = new RangeList();
                parser.FindReferencesAsync(position, references, true).GetAwaiter().GetResult();
                System.Console.WriteLine("references: {0}", references.Count);
                foreach (IRange range in references)
                    System.Console.WriteLine("  {0}:{1}:{2}: {3}", Path.GetFileName((range as IFileRange)?.FileName), range.StartPoint.Y + 1, range.StartPoint.X + 1, ((range as IFileRange)?.SourceText ?? string.Empty).Trim());

                IList<IRange> folds;
                string foldsBy = "server";
                if (capabilities?.FoldingRangeProvider is { } folding && (folding.IsValue || folding.Bool))
                {
                    parser.Outline();
                    folds = WaitForNotification<OutliningEventArgs>(notifications, x => true)?.Ranges ?? new List<IRange>();
                }
                else
                {
                    // The server has no folding: the parser's own tokenizer outlines the text.
                    foldsBy = "parser";
                    parser.ReparseText();
                    folds = new List<IRange>();
                    parser.Outline(folds);
                }

                System.Console.WriteLine("folding ({0}): {1}", foldsBy, folds.Count);
                foreach (IRange range in folds)
                    System.Console.WriteLine("  lines {0}-{1}", range.StartPoint.Y + 1, range.EndPoint.Y + 1);

                if (capabilities?.DocumentRangeFormattingProvider is { } formatting && (formatting.IsValue || formatting.Bool))
                {
                    int last = parser.Strings.Count - 1;
                    Point start = Point.Empty, end = new Point(last < 0 ? 0 : parser.Strings[last].Length, Math.Max(last, 0));
                    parser.SmartFormat(ref start, ref end, true, 4, false, null);
                    var changes = WaitForNotification<TextChangesEventArgs>(notifications, x => true, TimeSpan.FromSeconds(10))?.Changes ?? new List<ITextUndo>();
                    System.Console.WriteLine("formatting: {0} edit(s)", changes.Count);
                    foreach (var change in changes)
                        System.Console.WriteLine("  {0}:{1}-{2}:{3} -> \"{4}\"", change.StartPt.Y + 1, change.StartPt.X + 1, change.EndPt.Y + 1, change.EndPt.X + 1, change.Text.Replace("\n", "\\n"));
                }
                else
                {
                    System.Console.WriteLine("formatting: not offered by the server");
                }

                return 0;
            }
            finally
            {
                parser.Dispose();
            }
        }

        private static LspParser InServerLayout(LspParser parser, string servers, string layout)
        {
            parser.Workspace.ServerDeploymentOptions.ApplicationDefinedServerDirectory = Path.Combine(servers, layout);
            return parser;
        }

        private static LspParser Deployed(LspParser parser, string root, Action deploy)
        {
            deploy();
            parser.Workspace.ServerDeploymentOptions.EmbeddedDeploymentTargetDirectory = root;
            return parser;
        }

        private static ICodeCompletionProvider LspComplete(LspParser parser, CodeCompletionType type, Point position)
        {
            var e = new CodeCompletionArgs { CompletionType = type, StartPosition = position };
            using (var cancellation = new CancellationTokenSource(LspTimeout))
                parser.DoCodeCompletionAsync(position, e, cancellation.Token, false).GetAwaiter().GetResult();
            return e.Provider;
        }

        /// <summary>
        /// Waits for the parser's next notification of the type that matches, or gives null.
        /// </summary>
        private static T WaitForNotification<T>(BlockingCollection<EventArgs> notifications, Func<T, bool> match, TimeSpan? timeout = null)
            where T : EventArgs
        {
            var stop = DateTime.UtcNow + (timeout ?? LspTimeout);
            for (var left = stop - DateTime.UtcNow; left > TimeSpan.Zero; left = stop - DateTime.UtcNow)
            {
                if (notifications.TryTake(out var e, left) && e is T value && match(value))
                    return value;
            }

            return null;
        }
    }
}

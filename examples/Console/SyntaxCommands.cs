/*
 * Syntax commands: colour a file line by line (tokens), complete at a position (complete), list
 * its foldable regions (fold) and the indentation of a new line (indent). The parser is chosen
 * by the file's extension: the file's own parser (.py, .cs, .vb, .ts, .js, .css, .xml, .xaml ...),
 * else a Generic scheme parser when one knows the extension, else the TextMate parser;
 * --parser generic:<Name> or --parser textmate chooses one. complete and fold use the file's own
 * parser or the TextMate parser (the scheme parsers only colour); indent the TextMate parser.
 * xml prints the element tree, outline and syntax errors the core XmlParser builds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Generic;
using Veldevik.Syntax.Parsers.TextMate;

namespace Veldevik.Examples.Console
{
    public static partial class Program
    {
        private static readonly Dictionary<string, Func<SchemeParser>> GenericParsers = new Dictionary<string, Func<SchemeParser>>(StringComparer.OrdinalIgnoreCase)
        {
            ["Assembler"] = () => new AssemblerParser(),
            ["Batch"] = () => new BatchParser(),
            ["Cobol"] = () => new CobolParser(),
            ["C"] = () => new C_SchemeParser(),
            ["Cs"] = () => new Cs_SchemeParser(),
            ["CBuilder"] = () => new CBuilderParser(),
            ["Delphi"] = () => new DelphiParser(),
            ["Dfm"] = () => new DfmParser(),
            ["Html"] = () => new Html_SchemeParser(),
            ["HtmlScripts"] = () => new HtmlScriptsParser(),
            ["Il"] = () => new IlParser(),
            ["Ini"] = () => new IniParser(),
            ["Js"] = () => new Js_SchemeParser(),
            ["JScript"] = () => new JScriptParser(),
            ["Perl"] = () => new PerlParser(),
            ["PHP"] = () => new PHPParser(),
            ["Python"] = () => new Python_SchemeParser(),
            ["Sql"] = () => new Sql_SchemeParser(),
            ["TclTk"] = () => new TclTkParser(),
            ["UnixShell"] = () => new UnixShellParser(),
            ["VbNet"] = () => new VbNet_SchemeParser(),
            ["VbScript"] = () => new VbScript_SchemeParser(),
            ["VbScripts"] = () => new VbScripts_SchemeParser(),
            ["Xml"] = () => new Xml_SchemeParser(),
            ["XmlScripts"] = () => new XmlScripts_SchemeParser(),
        };

        private static readonly Dictionary<string, string> GenericExtensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".asm"] = "Assembler", [".s"] = "Assembler", [".bat"] = "Batch", [".cmd"] = "Batch", [".cbl"] = "Cobol", [".cob"] = "Cobol",
            [".c"] = "C", [".h"] = "C", [".cs"] = "Cs", [".cpp"] = "CBuilder", [".cc"] = "CBuilder", [".hpp"] = "CBuilder",
            [".pas"] = "Delphi", [".dpr"] = "Delphi", [".dfm"] = "Dfm", [".html"] = "Html", [".htm"] = "Html", [".il"] = "Il",
            [".ini"] = "Ini", [".java"] = "Js", [".js"] = "JScript", [".pl"] = "Perl", [".pm"] = "Perl", [".php"] = "PHP",
            [".py"] = "Python", [".sql"] = "Sql", [".tcl"] = "TclTk", [".sh"] = "UnixShell", [".vb"] = "VbNet",
            [".vbs"] = "VbScript", [".asp"] = "VbScripts", [".xml"] = "Xml", [".xsl"] = "XmlScripts", [".xslt"] = "XmlScripts",
        };

        [Command("tokens", "<file> [--parser generic:<Name>|textmate]: the tokens and styles of each line, with the lexer state each line ends in")]
        private static int Tokens(string[] args)
        {
            string file = Arg(args, 0, "<file>");
            ILexer lexer = ChooseLexer(file, ParserOption(args));
            System.Console.WriteLine("# {0}: {1}", Path.GetFileName(file), Describe(lexer));
            int state = 0;
            string[] lines = StringList.SplitLines(File.ReadAllText(file));
            for (int i = 0; i < lines.Length; i++)
            {
                StringItemInfo[] colorData = new StringItemInfo[lines[i].Length];
                int stateIn = state;
                state = lexer.ParseText(state, i, lines[i], ref colorData);
                string tokens = string.Join(" ", SplitTokens(lines[i], colorData)
                    .Where(t => t.Text.Trim().Length > 0)
                    .Select(t => string.Format("{0}={1}", Quote(t.Text), StyleName(lexer, t.Style))));
                System.Console.WriteLine("{0,4} [{1}>{2}] {3}", i + 1, stateIn, state, tokens);
            }

            return 0;
        }

        [Command("complete", "<file> <line> <col>: word, snippet or brace completion at a position (1-based), by the file's own parser or the TextMate parser")]
        private static int Complete(string[] args)
        {
            string file = Arg(args, 0, "<file>");
            int line = int.Parse(Arg(args, 1, "<line>")) - 1;
            int col = int.Parse(Arg(args, 2, "<col>")) - 1;
            if (LoadAdvanced(file) is SyntaxParser advanced)
                return CompleteAdvanced(advanced, file, line, col);
            TextMateParser parser = LoadTextMate(file);
            string text = line < parser.Strings.Count ? parser.Strings[line] : string.Empty;
            col = Math.Max(0, Math.Min(col, text.Length));
            var position = new Point(col, line);

            var e = new CodeCompletionArgs();
            char before = col > 0 ? text[col - 1] : '\0';
            e.KeyChar = before;
            e.CompletionType = char.IsLetterOrDigit(before) || before == '_' || before == '\0' || char.IsWhiteSpace(before)
                ? CodeCompletionType.CompleteWord : parser.GetCompletionType(before);
            StringItemInfo[] colorData = new StringItemInfo[text.Length];
            parser.CodeCompletion(text, colorData, position, e);

            System.Console.WriteLine("# {0} {1}:{2}: {3}", Path.GetFileName(file), line + 1, col + 1, e.CompletionType);
            if (!e.NeedShow || e.Provider == null)
            {
                System.Console.WriteLine("nothing to complete");
                return 1;
            }

            if (e.Provider is BraceInfo brace)
            {
                System.Console.WriteLine("insert {0}", Quote(brace.Brace));
                return 0;
            }

            string prefix = text.Substring(e.StartPosition.X, col - e.StartPosition.X);
            var members = (IListMembers)e.Provider;
            var matching = members.Where(m => m.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
            System.Console.WriteLine("replace from column {0} ({1}); {2} items, {3} starting with it",
                e.StartPosition.X + 1, Quote(prefix), members.Count, matching.Count);
            foreach (var member in matching)
            {
                var snippet = parser.CompletionRepository.GetCodeSnippets(parser.Scheme.FileType)?.FindByShortcut(member.Name);
                System.Console.WriteLine(snippet != null ? "  {0} (snippet) {1}" : "  {0}", member.Name,
                    snippet != null ? Quote(snippet.GetExpandedCode().TrimEnd()) : null);
            }

            return 0;
        }

        [Command("fold", "<file>: the foldable regions, by the file's own parser or the TextMate parser (folding markers and indentation)")]
        private static int Fold(string[] args)
        {
            string file = Arg(args, 0, "<file>");
            if (LoadAdvanced(file) is SyntaxParser advanced)
                return FoldAdvanced(advanced, file);
            TextMateParser parser = LoadTextMate(file);
            System.Console.WriteLine("# {0}: {1} regions", Path.GetFileName(file), parser.FoldedRanges.Count);
            foreach (var range in parser.FoldedRanges.OrderBy(r => r.StartPoint.Y).ThenBy(r => r.StartPoint.X))
            {
                int level = (range as FoldedRange)?.Level ?? 0;
                string first = parser.Strings[range.StartPoint.Y].Trim();
                System.Console.WriteLine("{0}lines {1}-{2}: {3}", new string(' ', 2 * Math.Max(0, level - 1)),
                    range.StartPoint.Y + 1, Math.Min(range.EndPoint.Y + 1, parser.Strings.Count), first);
            }

            return 0;
        }

        [Command("indent", "<file> <line>: the indentation a new line typed after line <line> gets (smart indent, TextMate parser)")]
        private static int Indent(string[] args)
        {
            string file = Arg(args, 0, "<file>");
            int line = int.Parse(Arg(args, 1, "<line>"));
            TextMateParser parser = LoadTextMate(file);
            line = Math.Max(0, Math.Min(line, parser.Strings.Count));
            parser.Strings.Insert(line, string.Empty);
            parser.ReparseText();
            string indent = parser.GetSmartIndentString(line, true, true, 4);
            System.Console.WriteLine("# {0}: new line {1} after {2}", Path.GetFileName(file), line + 1, Quote(line > 0 ? parser.Strings[line - 1] : string.Empty));
            System.Console.WriteLine(indent == null ? "indent: (editor default)" : string.Format("indent: {0} ({1} columns)", Quote(indent), indent.Replace("\t", "    ").Length));
            return 0;
        }

        [Command("xml", "<file>: the element tree, outlining regions and syntax errors of an XML file (core XmlParser)")]
        private static int Xml(string[] args)
        {
            string file = Arg(args, 0, "<file>");
            var parser = new XmlParser();
            parser.FileName = file;
            parser.Strings.LoadFile(file);
            parser.ReparseText();
            System.Console.WriteLine("# {0}", Path.GetFileName(file));
            PrintXmlNode(parser.SyntaxTree.Root, 0);
            var ranges = new List<Veldevik.Common.IRange>();
            parser.Outline(ranges);
            System.Console.WriteLine("outline: {0}", string.Join(", ", ranges.Select(r => string.Format("lines {0}-{1}", r.StartPoint.Y + 1, r.EndPoint.Y + 1))));
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            foreach (var error in errors)
                System.Console.WriteLine("error {0}:{1}: {2}", error.Position.Y + 1, error.Position.X + 1, error.Description);
            return errors.Count == 0 ? 0 : 1;
        }

        private static void PrintXmlNode(ISyntaxNode node, int depth)
        {
            foreach (ISyntaxNode child in node.ChildList)
            {
                string text;
                switch (child.NodeType)
                {
                    case XmlNodeType.OpenTag:
                        var attributes = child.FindNode(XmlNodeType.Attribute);
                        text = "<" + child.Name + (attributes == null ? string.Empty : " " + string.Join(" ", attributes.ChildList.Select(
                            a => a.Name + "=" + Quote(a.GetAttrValue(XmlNodeType.AttributeValue.ToString()) ?? string.Empty)))) + ">";
                        break;
                    case XmlNodeType.Text:
                        text = "text " + Quote(child.Name);
                        break;
                    case XmlNodeType.Comment:
                        text = "comment";
                        break;
                    case XmlNodeType.CDATA:
                        text = "CDATA";
                        break;
                    case XmlNodeType.Entity:
                        text = "entity " + child.Name;
                        break;
                    case XmlNodeType.Reserved:
                        text = "declaration";
                        break;
                    default:
                        continue;
                }

                System.Console.WriteLine("{0}{1} (line {2})", new string(' ', 2 * depth), text, child.Position.Y + 1);
                if (child.NodeType == XmlNodeType.OpenTag)
                    PrintXmlNode(child, depth + 1);
            }
        }

        private static string ParserOption(string[] args)
        {
            int i = Array.IndexOf(args, "--parser");
            return i >= 0 ? Arg(args, i + 1, "--parser value") : null;
        }

        private static ILexer ChooseLexer(string file, string option)
        {
            if (option != null && option.StartsWith("generic:", StringComparison.OrdinalIgnoreCase))
            {
                string name = option.Substring("generic:".Length);
                if (!GenericParsers.TryGetValue(name, out var create))
                    throw new UsageException("unknown scheme " + name + "; known: " + string.Join(", ", GenericParsers.Keys));
                return create();
            }

            if (option == null && LoadAdvanced(file) is ILexer advanced)
                return advanced;
            if (option == null && GenericExtensions.TryGetValue(Path.GetExtension(file), out string scheme))
                return GenericParsers[scheme]();
            return LoadTextMate(file);
        }

        private static TextMateParser LoadTextMate(string file)
        {
            var parser = new TextMateParser();
            parser.FileName = file;
            parser.Strings.LoadFile(file);
            parser.ReparseText();
            return parser;
        }

        private static string Describe(ILexer lexer)
        {
            if (lexer is TextMateParser tm)
                return "TextMate " + (tm.LanguageDefinition.Language?.Id ?? "(no grammar)");
            if (AdvancedParsers.ContainsKey(Path.GetExtension(lexer.FileName)))
                return lexer.GetType().Name;
            return "Generic " + lexer.Scheme.Name;
        }

        private static IEnumerable<(string Text, int Style)> SplitTokens(string text, StringItemInfo[] colorData)
        {
            int start = 0;
            for (int i = 1; i <= text.Length; i++)
            {
                if (i == text.Length || colorData[i].Data != colorData[start].Data)
                {
                    yield return (text.Substring(start, i - start), colorData[start].Data - 1);
                    start = i;
                }
            }
        }

        private static string StyleName(ILexer lexer, int style)
        {
            if (style < 0 || style >= lexer.Scheme.Styles.Count)
                return "-";
            ILexStyle lexStyle = lexer.Scheme.Styles[style];
            // TextMate styles without a theme rule name are named by their colours; show the colour.
            if (!lexStyle.Name.StartsWith("Color [", StringComparison.Ordinal))
                return lexStyle.Name;
            return lexStyle.ForeColor.IsEmpty ? "default" : string.Format("#{0:X2}{1:X2}{2:X2}", lexStyle.ForeColor.R, lexStyle.ForeColor.G, lexStyle.ForeColor.B);
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
        }
    }
}

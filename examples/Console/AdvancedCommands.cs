/*
 * The advanced parsers in the syntax commands: tokens, complete and fold pick them by the file's
 * extension (.xaml: XAMLParser, WPF or MAUI by the document's namespace), and outline prints the
 * tree they build.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Veldevik.Common.TypeScript;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Advanced;
using Veldevik.Syntax.Parsers.TypeScript;
using Veldevik.Syntax.Parsers.XAML;

namespace Veldevik.Examples.Console
{
    public static partial class Program
    {
        private static readonly Dictionary<string, Func<SyntaxParser>> AdvancedParsers = new Dictionary<string, Func<SyntaxParser>>(StringComparer.OrdinalIgnoreCase)
        {
            [".xaml"] = () => new XAMLParser(),
            [".css"] = () => new CssParser(),
            [".xml"] = () => new XmlParserWithSchema(),
            [".tt"] = () => new HtmlTemplateParser(),
            [".aspx"] = () => new ASPNETParser(),
        };

        /// <summary>
        /// Gives the advanced parser of the file's extension with the file parsed, or null.
        /// </summary>
        private static SyntaxParser LoadAdvanced(string file)
        {
            if (!AdvancedParsers.TryGetValue(Path.GetExtension(file), out var create))
                return null;
            SyntaxParser parser = create();
            parser.FileName = file;
            parser.Strings.LoadFile(file);
            parser.ReparseText();
            if (parser is XmlParserWithSchema xml)
                xml.Schema = LoadSchema(file, parser.SyntaxTree.Root);
            return parser;
        }

        /// <summary>
        /// The schema of an XML file: the document element's xsi:noNamespaceSchemaLocation, else
        /// the .xsd of the same name; null when there is none.
        /// </summary>
        private static System.Xml.Schema.XmlSchema LoadSchema(string file, ISyntaxNode root)
        {
            var element = root.ChildList.FirstOrDefault(n => n.NodeType == XmlNodeType.OpenTag);
            var location = element?.FindNode(XmlNodeType.Attribute)?.ChildList.FirstOrDefault(a => a.Name.EndsWith(":noNamespaceSchemaLocation"));
            string path = location != null
                ? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), location.GetAttrValue(XmlNodeType.AttributeValue.ToString()))
                : Path.ChangeExtension(file, ".xsd");
            if (!File.Exists(path))
                return null;
            using (var reader = System.Xml.XmlReader.Create(path))
                return System.Xml.Schema.XmlSchema.Read(reader, null);
        }

        private static int CompleteAdvanced(SyntaxParser parser, string file, int line, int col)
        {
            string text = line < parser.Strings.Count ? parser.Strings[line] : string.Empty;
            col = Math.Max(0, Math.Min(col, text.Length));
            var e = new CodeCompletionArgs { KeyChar = col > 0 ? text[col - 1] : '\0' };
            if (char.IsLetterOrDigit(e.KeyChar) || e.KeyChar == '-')
                e.CompletionType = parser is XAMLParser || parser is TypeScriptParser ? CodeCompletionType.ListMembers : CodeCompletionType.CompleteWord;
            parser.CodeCompletion(text, new StringItemInfo[text.Length], new Point(col, line), e);
            System.Console.WriteLine("# {0} {1}:{2}: {3} ({4})", Path.GetFileName(file), line + 1, col + 1, e.CompletionType, parser.GetType().Name);
            var members = e.Provider as IListMembers;
            if (members == null || members.Count == 0)
            {
                System.Console.WriteLine("nothing to complete");
                return 1;
            }

            System.Console.WriteLine("replace from column {0}; {1} items", e.StartPosition.X + 1, members.Count);
            foreach (var member in members.OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase))
                System.Console.WriteLine("  {0}", member.Name);
            return 0;
        }

        private static int FoldAdvanced(SyntaxParser parser, string file)
        {
            var ranges = new List<Veldevik.Common.IRange>();
            parser.Outline(ranges);
            System.Console.WriteLine("# {0}: {1} regions ({2})", Path.GetFileName(file), ranges.Count, parser.GetType().Name);
            foreach (var range in ranges.OrderBy(r => r.StartPoint.Y).ThenBy(r => r.StartPoint.X))
                System.Console.WriteLine("lines {0}-{1}: {2}", range.StartPoint.Y + 1, range.EndPoint.Y + 1, parser.Strings[range.StartPoint.Y].Trim());
            return 0;
        }

        [Command("outline", "<file>: the syntax tree an advanced parser (.xaml, .css, .xml with its schema, .tt, .aspx) builds, or the navigation tree of a .ts/.js file, with its syntax errors")]
        private static int Outline(string[] args)
        {
            string file = Arg(args, 0, "<file>");
            SyntaxParser parser = LoadAdvanced(file) ?? throw new UsageException("no advanced parser for " + Path.GetExtension(file) + "; known: " + string.Join(", ", AdvancedParsers.Keys));
            System.Console.WriteLine("# {0} ({1})", Path.GetFileName(file), parser.GetType().Name);
            if (parser is TypeScriptParser typeScript)
                PrintNavigationTree(typeScript, TypeScriptProject.DefaultProject.Parser.GetNavigationTree(typeScript.Repository.FileName), 0);
            else
                PrintNode(parser.SyntaxTree.Root, 0);
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            foreach (var error in errors)
                System.Console.WriteLine("error {0}:{1}: {2}", error.Position.Y + 1, error.Position.X + 1, error.Description);
            return 0;
        }

        private static void PrintNode(ISyntaxNode node, int depth)
        {
            if (!node.HasChildren)
                return;
            foreach (ISyntaxNode child in node.ChildList)
            {
                System.Console.WriteLine("{0}{1} [{2}] lines {3}-{4}", new string(' ', 2 * depth), child.Name.Length > 0 ? child.Name : "-", child.NodeType,
                    child.Range.StartPoint.Y + 1, child.Range.EndPoint.Y + 1);
                PrintNode(child, depth + 1);
            }
        }
    }
}

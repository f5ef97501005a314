/*
 * Python commands: .py files go to the Python parser in tokens, complete, fold and outline; and
 * the outline and syntax errors of a .py file (py-outline), completion at a
 * position (py-complete: members after '.', parameter info in a call, names elsewhere), quick
 * info on a name (py-quickinfo), go to definition (py-definition) and find references
 * (py-references), all by the Python parser of Veldevik.Syntax.Parsers.Advanced.Python.
 * --iron uses the IronPython parser (.NET types after 'import clr'); --path <dir> adds a module
 * search path (the file's folder is always one). Lines and columns are 1-based.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Veldevik.Common;
using Veldevik.Common.Python;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Python;

namespace Veldevik.Examples.Console
{
    public static partial class Program
    {
        /// <summary>
        /// tokens, complete, fold and outline pick the Python parser for .py files.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterPythonParser()
        {
            AdvancedParsers[".py"] = () => new PythonParser();
        }

        [Command("py-outline", "<file> [--iron] [--path <dir>]: the classes and functions of a Python file and its syntax errors")]
        private static int PyOutline(string[] args)
        {
            PythonParser parser = LoadPython(args);
            System.Console.WriteLine("# {0}", Path.GetFileName(parser.FileName));
            PrintPythonOutline(parser.SyntaxTree.Root, 0);
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            foreach (var error in errors)
                System.Console.WriteLine("error {0}:{1}: {2}", error.Position.Y + 1, error.Position.X + 1, error.Description);
            return errors.Count == 0 ? 0 : 1;
        }

        [Command("py-complete", "<file> <line> <col> [--iron] [--path <dir>]: members after '.', parameter info in a call, names elsewhere")]
        private static int PyComplete(string[] args)
        {
            PythonParser parser = LoadPython(args);
            Point position = PythonPosition(parser, args);
            string text = parser.Strings[position.Y];
            char before = position.X > 0 ? text[position.X - 1] : '\0';
            var type = char.IsLetterOrDigit(before) || before == '_' ? CodeCompletionType.CompleteWord : parser.GetCompletionType(before);
            if (type == CodeCompletionType.None)
                type = CodeCompletionType.CompleteWord;
            var e = new CodeCompletionArgs { CompletionType = type };
            parser.CodeCompletion(text, null, position, e);
            System.Console.WriteLine("# {0} {1}:{2}: {3}", Path.GetFileName(parser.FileName), position.Y + 1, position.X + 1, type);
            if (e.Provider is IParameterInfo info && info.Count > 0)
            {
                foreach (IListMember member in info)
                    System.Console.WriteLine("{0}{1} (argument {2})", member.Name, member.GetParamText(false), member.CurrentParamIndex + 1);
                return 0;
            }

            if (!(e.Provider is IListMembers members) || members.Count == 0)
            {
                System.Console.WriteLine("nothing to complete");
                return 1;
            }

            for (int i = 0; i < members.Count; i++)
                System.Console.WriteLine("  {0}{1}", members[i].Name, i == e.SelIndex ? " (selected)" : string.Empty);
            return 0;
        }

        [Command("py-quickinfo", "<file> <line> <col> [--iron] [--path <dir>]: the quick info of the name at a position")]
        private static int PyQuickInfo(string[] args)
        {
            PythonParser parser = LoadPython(args);
            Point position = PythonPosition(parser, args);
            var e = new CodeCompletionArgs { CompletionType = CodeCompletionType.QuickInfo };
            parser.CodeCompletion(parser.Strings[position.Y], null, position, e);
            if (!(e.Provider is IQuickInfo info))
            {
                System.Console.WriteLine("no symbol");
                return 1;
            }

            System.Console.WriteLine(info.Text.Replace("\r\n", "\n"));
            return 0;
        }

        [Command("py-definition", "<file> <line> <col> [--iron] [--path <dir>]: where the name at a position is declared")]
        private static int PyDefinition(string[] args)
        {
            PythonParser parser = LoadPython(args);
            SymbolLocation location = parser.FindDeclaration(PythonPosition(parser, args));
            if (location == null)
            {
                System.Console.WriteLine("no declaration");
                return 1;
            }

            System.Console.WriteLine("{0}:{1}:{2}", location.FileName, location.Line + 1, location.Column + 1);
            return 0;
        }

        [Command("py-references", "<file> <line> <col> [--iron] [--path <dir>]: the references of the name at a position")]
        private static int PyReferences(string[] args)
        {
            PythonParser parser = LoadPython(args);
            var references = new RangeList();
            parser.FindReferences(PythonPosition(parser, args), references);
            foreach (IRange range in references.OrderBy(r => r.StartPoint.Y).ThenBy(r => r.StartPoint.X))
                System.Console.WriteLine("{0}:{1}: {2}", range.StartPoint.Y + 1, range.StartPoint.X + 1, ((range as IFileRange)?.SourceText ?? string.Empty).Trim());
            return references.Count == 0 ? 1 : 0;
        }

        private static PythonParser LoadPython(string[] args)
        {
            string file = Path.GetFullPath(Arg(args, 0, "<file>"));
            var paths = new List<string> { Path.GetDirectoryName(file) };
            for (int i = Array.IndexOf(args, "--path"); i >= 0; i = Array.IndexOf(args, "--path", i + 1))
                paths.Add(Path.GetFullPath(Arg(args, i + 1, "--path value")));
            bool iron = args.Contains("--iron");
            PythonParser parser = iron ? new IronPythonParser() : new PythonParser();
            parser.FileName = file;
            parser.CodeEnvironment = new CodeEnvironment(null, paths, iron ? new[] { "System" } : null, null, TechnologyEnvironment.NetCore);
            parser.Strings.LoadFile(file);
            parser.ReparseText();
            return parser;
        }

        private static Point PythonPosition(PythonParser parser, string[] args)
        {
            int line = Math.Max(0, Math.Min(int.Parse(Arg(args, 1, "<line>")) - 1, parser.Strings.Count - 1));
            int col = Math.Max(0, Math.Min(int.Parse(Arg(args, 2, "<col>")) - 1, parser.Strings[line].Length));
            return new Point(col, line);
        }

        private static void PrintPythonOutline(ISyntaxNode node, int depth)
        {
            if (!node.HasChildren)
                return;
            foreach (ISyntaxNode child in node.ChildList)
            {
                bool isClass = child.NodeType == (int)PythonNodeType.Class;
                if (isClass || child.NodeType == (int)PythonNodeType.Method)
                {
                    string parameters = isClass ? string.Empty : "(" + string.Join(", ",
                        child.FindNode((int)PythonNodeType.ParameterList)?.ChildList.Select(p => p.Name) ?? Enumerable.Empty<string>()) + ")";
                    System.Console.WriteLine("{0}{1} {2}{3} (line {4})", new string(' ', 2 * depth), isClass ? "class" : "def",
                        child.Name, parameters, child.Position.Y + 1);
                    PrintPythonOutline(child, depth + 1);
                }
                else if (child.NodeType == (int)PythonNodeType.BlockStatement)
                    PrintPythonOutline(child, depth);
            }
        }
    }
}

/*
 * Roslyn commands: .cs and .vb files go to the Roslyn parsers (CsParser, VbParser) in tokens,
 * complete, fold and outline; roslyn prints a file's outline (declarations and #region blocks,
 * with levels and captions) or, at a position (1-based), what completion shows there: members
 * after '.', parameter info inside a call's parentheses (overloads, parameters, the current one),
 * names in scope elsewhere, or with --info the description of the symbol at the position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Roslyn;

namespace Veldevik.Examples.Console
{
    public static partial class Program
    {
        /// <summary>
        /// tokens, complete, fold and outline pick the Roslyn parsers for .cs and .vb files.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterRoslynParsers()
        {
            AdvancedParsers[".cs"] = () => new CsParser();
            AdvancedParsers[".vb"] = () => new VbParser();
        }

        [Command("roslyn", "<file.cs|file.vb> [<line> <col> [--info]]: the outline (declarations, #region), or completion, parameter info or quick info at a position, by Roslyn")]
        private static int Roslyn(string[] args)
        {
            string file = Arg(args, 0, "<file>");
            var parser = LoadAdvanced(file) as RoslynParser ?? throw new UsageException("not a .cs or .vb file: " + file);
            if (args.Length < 3)
            {
                var ranges = new List<IRange>();
                parser.Outline(ranges);
                System.Console.WriteLine("# {0}: {1} regions ({2})", Path.GetFileName(file), ranges.Count, parser.GetType().Name);
                foreach (OutlineRange range in ranges.OrderBy(r => r.StartPoint.Y).ThenBy(r => r.StartPoint.X))
                    System.Console.WriteLine("{0}lines {1}-{2}: {3}", new string(' ', 2 * range.Level), range.StartPoint.Y + 1, range.EndPoint.Y + 1,
                        range.Text != SyntaxConsts.OutlineText ? range.Text : parser.Strings[range.StartPoint.Y].Trim());
                return 0;
            }

            int line = int.Parse(args[1]) - 1;
            int col = int.Parse(args[2]) - 1;
            string text = line < parser.Strings.Count ? parser.Strings[line] : string.Empty;
            col = Math.Max(0, Math.Min(col, text.Length));
            var e = new CodeCompletionArgs();
            char before = col > 0 ? text[col - 1] : '\0';
            if (args.Contains("--info"))
                e.CompletionType = CodeCompletionType.QuickInfo;
            else if (before != '.' && before != '(' && before != ',')
                e.CompletionType = text.Substring(0, col).Count(c => c == '(') > text.Substring(0, col).Count(c => c == ')') && !char.IsLetterOrDigit(before)
                    ? CodeCompletionType.ParameterInfo : CodeCompletionType.CompleteWord;
            else
                e.KeyChar = before;
            parser.CodeCompletion(text, new StringItemInfo[text.Length], new Point(col, line), e);
            System.Console.WriteLine("# {0} {1}:{2}: {3}", Path.GetFileName(file), line + 1, col + 1, e.CompletionType);
            if (!e.NeedShow)
            {
                System.Console.WriteLine("nothing to show");
                return 1;
            }

            switch (e.Provider)
            {
                case QuickInfo info:
                    System.Console.WriteLine(info.Text);
                    break;
                case ParameterInfo parameters:
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        var member = parameters[i];
                        System.Console.WriteLine("{0} {1}({2}){3}", i == parameters.SelIndex ? "*" : " ", member.Name,
                            string.Join(", ", member.Parameters.Select((p, k) => (k == parameters.CurrentParamIndex ? "[" : string.Empty)
                                + ListMember.JoinWithSpace(p.Qualifier, p.DataType, p.Name) + (k == parameters.CurrentParamIndex ? "]" : string.Empty))),
                            member.DataType.Length > 0 ? " : " + member.DataType : string.Empty);
                    }

                    break;
                case IListMembers members:
                    string prefix = text.Substring(e.StartPosition.X, col - e.StartPosition.X);
                    var matching = members.Where(m => m.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase).ToList();
                    System.Console.WriteLine("replace from column {0} ({1}); {2} items, {3} starting with it", e.StartPosition.X + 1, Quote(prefix), members.Count, matching.Count);
                    foreach (var member in matching.Take(50))
                        System.Console.WriteLine("  {0}", member);
                    break;
            }

            return 0;
        }
    }
}

using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Roslyn;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Xunit;

namespace Veldevik.Syntax.Parsers.Roslyn.Tests
{
    public class RoslynParserTests
    {
        private static T Parse<T>(string code)
            where T : RoslynParser, new()
        {
            var parser = new T();
            parser.Strings = new StringList(StringList.SplitLines(code));
            parser.ReparseText();
            return parser;
        }

        // (token text, style name) pairs of one line, whitespace left out.
        private static List<string> Colour(RoslynParser parser, int line)
        {
            string text = parser.Strings[line];
            var data = new StringItemInfo[text.Length];
            parser.ParseText(0, line, text, ref data);
            var result = new List<string>();
            for (int start = 0, i = 1; i <= text.Length; i++)
            {
                if (i < text.Length && data[i].Data == data[start].Data)
                    continue;
                if (text.Substring(start, i - start).Trim().Length > 0)
                    result.Add(text.Substring(start, i - start) + "=" + parser.Scheme.Styles[data[start].Data - 1].Name);
                start = i;
            }

            return result;
        }

        private static CodeCompletionArgs Complete(RoslynParser parser, int line, int col, char keyChar, CodeCompletionType type = CodeCompletionType.None)
        {
            var e = new CodeCompletionArgs { KeyChar = keyChar, CompletionType = type };
            parser.CodeCompletion(parser.Strings[line], null, new Point(col, line), e);
            return e;
        }

        private static List<string> Outline(RoslynParser parser)
        {
            var ranges = new List<IRange>();
            parser.Outline(ranges);
            return ranges.Cast<OutlineRange>().OrderBy(r => r.StartPoint.Y).ThenBy(r => r.Level)
                .Select(r => $"{r.StartPoint.Y}-{r.EndPoint.Y}:{r.Level}:{r.Text}").ToList();
        }

        [Fact]
        public void ColoursCSharpAndVisualBasicFromRoslynClassification()
        {
            var cs = Parse<CsParser>("class A { string s = \"x\"; int n = 42; } // note\n/* multi\nline */ A a;");
            Assert.Equal(new[] { "class=Reswords", "A=TypeNames", "{=Symbols", "string=Reswords", "s=Idents", "==Symbols", "\"x\"=Strings", ";=Symbols",
                "int=Reswords", "n=Idents", "==Symbols", "42=Numbers", ";=Symbols", "}=Symbols", "// note=Comments" }, Colour(cs, 0));
            // The block comment's second line is a comment, known from the whole document.
            Assert.Equal(new[] { "line */=Comments", "A=TypeNames", "a=Idents", ";=Symbols" }, Colour(cs, 2));

            var vb = Parse<VbParser>("Module M\n    Dim s As String = \"x\" ' note\n#Region \"R\"\n#End Region\nEnd Module");
            Assert.Equal(new[] { "Dim=Reswords", "s=Idents", "As=Reswords", "String=Reswords", "==Symbols", "\"x\"=Strings", "' note=Comments" }, Colour(vb, 1));
            Assert.Equal(new[] { "#Region=Directives", "\"R\"=Strings" }, Colour(vb, 2));
            // A line given with other text than the document holds is classified alone.
            var data = new StringItemInfo[7];
            vb.ParseText(0, 1, "Sub F()", ref data);
            Assert.Equal("Reswords", vb.Scheme.Styles[data[0].Data - 1].Name);
        }

        [Fact]
        public void OutlinesNestedDeclarationsAndRegions()
        {
            var cs = Parse<CsParser>(string.Join("\n",
                "namespace N", "{", "    #region Types", "    class A", "    {", "        #region Inner", "        void F()", "        {", "        }",
                "        #endregion", "    }", "    #endregion", "}", "#endregion"));
            Assert.Equal(new[] { "0-12:0:...", "2-11:0:Types", "3-10:1:...", "5-9:1:Inner", "6-8:2:..." }, Outline(cs));
            Assert.Equal(5, cs.FoldedRanges.Count);

            var vb = Parse<VbParser>(string.Join("\n",
                "#Region \"Outer part\"", "Class A", "    #Region \"Helpers\"", "    Sub F()", "    End Sub", "    #End Region", "End Class", "#End Region", "#End Region"));
            Assert.Equal(new[] { "0-7:0:Outer part", "1-6:0:...", "2-5:1:Helpers", "3-4:1:..." }, Outline(vb));
            var dividers = new List<int>();
            vb.GetContentDividers(dividers);
            Assert.Equal(new[] { 1, 3 }, dividers);
        }

        [Fact]
        public void ReportsRoslynSyntaxErrors()
        {
            var errors = new List<ISyntaxError>();
            Assert.Equal(1, Parse<CsParser>("class A { void F() { int x = 1 } }").GetSyntaxErrors(errors));
            Assert.Equal(("CS1002", new Point(31, 0)), (errors[0].ErrorCode, errors[0].Position));
            var vb = Parse<VbParser>("Module M\n    Sub F()\nEnd Module");
            Assert.Equal(1, vb.GetSyntaxErrors(errors));
            Assert.Equal(("BC30026", 1), (errors[1].ErrorCode, errors[1].Position.Y));
            vb.Options &= ~SyntaxOptions.ReportErrors;
            Assert.Equal(0, vb.GetSyntaxErrors(errors));
        }

        [Fact]
        public void ListsMembersAfterDot()
        {
            var cs = Parse<CsParser>("class A { void F() { System.Console. } }");
            var e = Complete(cs, 0, 36, '.');
            Assert.Equal(CodeCompletionType.ListMembers, e.CompletionType);
            var names = ((IListMembers)e.Provider).Select(m => m.Name).ToList();
            Assert.Contains("WriteLine", names);
            Assert.DoesNotContain("class", names);

            var vb = Parse<VbParser>("Module M\n    Sub F(s As String)\n        s.Le\n        System.String.\n    End Sub\nEnd Module");
            e = Complete(vb, 2, 12, '\0', CodeCompletionType.ListMembers);
            var members = (IListMembers)e.Provider;
            Assert.Contains(members, m => m.Name == "Length" && m.Description.Contains("Integer"));
            Assert.DoesNotContain(members, m => m.Name == "Format");
            Assert.Equal(new Point(10, 2), e.StartPosition);
            e = Complete(vb, 3, 22, '.');
            names = ((IListMembers)e.Provider).Select(m => m.Name).ToList();
            Assert.Contains("Format", names);
            Assert.DoesNotContain("Length", names);
            // No member access: nothing to list.
            Assert.False(Complete(vb, 0, 8, '\0', CodeCompletionType.ListMembers).NeedShow);
        }

        [Fact]
        public void ShowsParameterInfoInArgumentLists()
        {
            var cs = Parse<CsParser>("class A { void F() { System.Math.Max(1, ); new System.Text.StringBuilder(); } }");
            var e = Complete(cs, 0, 40, ',');
            var info = Assert.IsType<ParameterInfo>(e.Provider);
            Assert.Equal(1, info.CurrentParamIndex);
            Assert.True(info.Count > 5);
            Assert.All(info, m => Assert.Equal("Max", m.Name));
            Assert.Equal(2, info[info.SelIndex].Parameters.Count);
            e = Complete(cs, 0, 73, '(');
            Assert.Contains(((ParameterInfo)e.Provider), m => m.Name == "StringBuilder" && m.Parameters.Count == 1 && m.Parameters[0].Name == "capacity");
            // A typed character that is not '(' or ',' asks for nothing; outside parentheses there is nothing.
            Assert.False(Complete(cs, 0, 39, '1', CodeCompletionType.ParameterInfo).NeedShow);
            Assert.False(Complete(cs, 0, 20, '\0', CodeCompletionType.ParameterInfo).NeedShow);

            var vb = Parse<VbParser>("Module M\n    Sub F()\n        System.Math.Max(1, \n    End Sub\nEnd Module");
            info = (ParameterInfo)Complete(vb, 2, 27, '\0', CodeCompletionType.ParameterInfo).Provider;
            Assert.Equal(1, info.CurrentParamIndex);
            Assert.Contains(info, m => m.Parameters.Count == 2 && m.Parameters[0].DataType == "Integer");
        }

        [Fact]
        public async System.Threading.Tasks.Task SolutionsKeepProjectsReferencesAndConditionals()
        {
            var solution = new VbSolution();
            var id = solution.AddProject("P", null);
            solution.WithDefaultAssemblies(TechnologyEnvironment.System, false, id, null);
            solution.SetProjectConditionals(new[] { "_MyType=WindowsForms", "DEBUG" }, id);
            solution.RegisterNamespaces(new[] { "System.Text" }, id, "Root");
            Assert.False(solution.RegisterAssembly("No.Such.Assembly", id));
            var parser = new VbParser(solution) { ProjectName = "P" };
            parser.Strings = new StringList(StringList.SplitLines("#If _MyType = \"WindowsForms\" Then\nClass A\n    Dim b As StringBuilder\nEnd Class\n#End If"));
            parser.ReparseText();
            var compilation = await parser.Repository.Document.Project.GetCompilationAsync();
            Assert.NotNull(compilation.GetTypeByMetadataName("Root.A"));
            Assert.Empty(compilation.GetDiagnostics().Where(d => d.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Error));
            Assert.True(solution.RemoveProject(id));
            Assert.False(solution.RemoveProject(id));
        }
    }
}

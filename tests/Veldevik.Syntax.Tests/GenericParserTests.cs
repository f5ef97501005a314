using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Generic;
using Xunit;

namespace Veldevik.Syntax.Tests
{
    public class GenericParserTests
    {
        // Colours one line from the given state; gives (token text, style name) pairs and the state after it.
        internal static List<(string Text, string Style)> Colour(ILexer lexer, string line, ref int state)
        {
            var data = new StringItemInfo[line.Length];
            state = lexer.ParseText(state, 0, line, ref data);
            var result = new List<(string, string)>();
            for (int start = 0, i = 1; i <= line.Length; i++)
            {
                if (i < line.Length && data[i].Data == data[start].Data)
                    continue;
                int style = data[start].Data - 1;
                result.Add((line.Substring(start, i - start), style >= 0 ? lexer.Scheme.Styles[style].Name : "-"));
                start = i;
            }

            return result;
        }

        [Fact]
        public void EachLanguageColoursKeywordsCommentsStringsAndNumbers()
        {
            var cases = new (Func<SchemeParser> Create, string Line, string[] Expected)[]
            {
                (() => new AssemblerParser(), "MOV eax, 10h ; load", new[] { "MOV=Reswords", "10h=Numbers", "; load=Comments" }),
                (() => new BatchParser(), "ECHO \"hi\" & rem note", new[] { "ECHO=Reswords", "\"hi\"=Strings", "rem note=Comments" }),
                (() => new CobolParser(), "display 'HI' 42. *> note", new[] { "display=Reswords", "'HI'=Strings", "42=Numbers", "*> note=Comments" }),
                (() => new C_SchemeParser(), "int x = 0x1F; // c", new[] { "int=Reswords", "0x1F=Numbers", "// c=Comments" }),
                (() => new Cs_SchemeParser(), "string s = @\"a\"\"b\"; // c", new[] { "string=Reswords", "@\"a\"\"b\"=Strings", "// c=Comments" }),
                (() => new CBuilderParser(), "#include <x>", new[] { "#include <x>=Directives" }),
                (() => new DelphiParser(), "BEGIN s := 'a'; { c } END", new[] { "BEGIN=Reswords", "'a'=Strings", "{ c }=Comments", "END=Reswords" }),
                (() => new DfmParser(), "object Form1: TForm1 Left = 8 Caption = 'Hi'", new[] { "object=Reswords", "8=Numbers", "'Hi'=Strings" }),
                (() => new Html_SchemeParser(), "<BODY class=\"x\"><!-- c -->", new[] { "BODY=Reswords", "class=Attributes", "\"x\"=Strings", "<!-- c -->=Comments" }),
                (() => new HtmlScriptsParser(), "<script>var x = 1; // c</script>", new[] { "var=Reswords", "1=Numbers", "// c=Comments", "</script>=Tags" }),
                (() => new IlParser(), ".method ldarg.0 ldstr \"s\" // c", new[] { ".method=Directives", "ldarg.0=Reswords", "\"s\"=Strings", "// c=Comments" }),
                (() => new IniParser(), "flag = true ; c", new[] { "flag=Attributes", "true=Reswords", "; c=Comments" }),
                (() => new Js_SchemeParser(), "public class A { int n = 5; } // c", new[] { "public=Reswords", "5=Numbers", "// c=Comments" }),
                (() => new JScriptParser(), "let s = `t`; /* c */", new[] { "let=Reswords", "`t`=Strings", "/* c */=Comments" }),
                (() => new PerlParser(), "my $x = \"a\"; # c", new[] { "my=Reswords", "$x=Variables", "\"a\"=Strings", "# c=Comments" }),
                (() => new PHPParser(), "<?php echo $x; // c ?>", new[] { "echo=Reswords", "$x=Variables", "// c =Comments", "?>=Directives" }),
                (() => new Python_SchemeParser(), "def f(): return 'a' # c", new[] { "def=Reswords", "'a'=Strings", "# c=Comments" }),
                (() => new Sql_SchemeParser(), "select * FROM t where n = 'x' -- c", new[] { "select=Reswords", "FROM=Reswords", "'x'=Strings", "-- c=Comments" }),
                (() => new TclTkParser(), "proc f {} { puts \"a\" } ;# c", new[] { "proc=Reswords", "puts=Reswords", "\"a\"=Strings", "# c=Comments" }),
                (() => new UnixShellParser(), "if [ $x ]; then echo 'a'; fi # c", new[] { "if=Reswords", "$x=Variables", "'a'=Strings", "# c=Comments" }),
                (() => new VbNet_SchemeParser(), "dim x As Integer = 1 ' c", new[] { "dim=Reswords", "Integer=Reswords", "1=Numbers", "' c=Comments" }),
                (() => new VbScript_SchemeParser(), "Dim s: s = \"a\" ' c", new[] { "Dim=Reswords", "\"a\"=Strings", "' c=Comments" }),
                (() => new VbScripts_SchemeParser(), "<% Dim x ' c %>", new[] { "Dim=Reswords", "' c =Comments", "%>=Directives" }),
                (() => new Xml_SchemeParser(), "<a x=\"1\"><!-- c -->", new[] { "a=Tags", "x=Attributes", "\"1\"=Strings", "<!-- c -->=Comments" }),
                (() => new XmlScripts_SchemeParser(), "<script>var x = 'a';</script>", new[] { "var=Reswords", "'a'=Strings", "</script>=Tags" }),
            };
            foreach (var c in cases)
            {
                var lexer = c.Create();
                Assert.NotEmpty(lexer.Scheme.States);
                int state = 0;
                var tokens = Colour(lexer, c.Line, ref state).Select(t => t.Text + "=" + t.Style).ToList();
                foreach (string expected in c.Expected)
                    Assert.True(tokens.Contains(expected), lexer.Scheme.Name + ": " + expected + " not in " + string.Join(" | ", tokens));
            }
        }

        [Fact]
        public void UnterminatedCommentOrStringCarriesItsStateToTheNextLine()
        {
            var cs = new Cs_SchemeParser();
            int state = 0;
            Colour(cs, "int a; /* open", ref state);
            Assert.NotEqual(0, state);
            var next = Colour(cs, "still */ int b;", ref state);
            Assert.Equal(("still */", "Comments"), next[0]);
            Assert.Contains(("int", "Reswords"), next);
            Assert.Equal(0, state);

            var py = new Python_SchemeParser();
            state = 0;
            Colour(py, "s = \"\"\"doc", ref state);
            Assert.Equal(("def f", "Strings"), Colour(py, "def f", ref state)[0]);
            Assert.Contains(("def", "Reswords"), Colour(py, "end\"\"\"; def g", ref state));
            Assert.Equal(0, state);
        }
    }
}

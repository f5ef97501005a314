using System.Collections.Generic;
using System.Linq;
using Veldevik.Syntax.CodeCompletion;
using Xunit;
using static Veldevik.Syntax.Parsers.Advanced.Tests.AdvancedParserTests;

namespace Veldevik.Syntax.Parsers.Advanced.Tests
{
    public class TemplateParserTests
    {
        private static List<string> Errors(SyntaxParser parser)
        {
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            return errors.Select(e => e.Description).ToList();
        }

        [Fact]
        public void T4OutlinesCodeBlocksAndCompletesMembers()
        {
            var parser = Parse<HtmlTemplateParser>("<#@ template language=\"C#\" #>\n<p>\n<#\n  string name = \"x\";\n  for (int i = 0; i < 2; i++)\n  {\n    name.\n  }\n  System.Console.\n#>\n</p>\n<#+ void Helper(int n)\n{\n  if (n > 0) { }\n}\n#>");
            // Nested C# blocks (for in a block, if in a method of a class feature block), moved to the template's lines.
            var lines = Outline(parser).Select(r => (r.StartPoint.Y, r.EndPoint.Y)).ToList();
            Assert.Contains((4, 7), lines);
            Assert.Contains((11, 14), lines);
            Assert.Contains((2, 9), lines);
            Assert.Contains("Substring", Complete(parser, 6, 9, '.'));
            Assert.Contains("WriteLine", Complete(parser, 8, 17, '.'));
            Assert.Empty(Errors(parser));
        }

        [Fact]
        public void AspxCompletesServerScriptAndReportsUnclosedTags()
        {
            var parser = Parse<ASPNETParser>("<%@ Page Language=\"C#\" %>\n<div>\n<script runat=\"server\">\n  void Load(System.Uri url)\n  {\n    url.\n  }\n</script>\n<ul><li>a</ul>\n");
            Assert.Contains((3, 6), Outline(parser).Select(r => (r.StartPoint.Y, r.EndPoint.Y)));
            Assert.Contains("Host", Complete(parser, 5, 8, '.'));
            // <li> closed by </ul>; <div> open at the end.
            Assert.Equal(new[] { "</div> expected", "</li> expected" }, Errors(parser));
        }

        [Fact]
        public void CsBlockWithoutClosingBraceIsReported()
        {
            var parser = Parse<HtmlTemplateParser>("<#@ template language=\"C#\" #>\n<#\n  if (true)\n  {\n#>\n<b>x</i>");
            Assert.Equal(new[] { "no open <i> for </i>", "} expected", "</b> expected" }, Errors(parser));
        }
    }
}

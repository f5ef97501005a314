using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Advanced;
using Xunit;

namespace Veldevik.Syntax.Parsers.Advanced.Tests
{
    public class AdvancedParserTests
    {
        internal static T Parse<T>(string text)
            where T : SyntaxParser, new()
        {
            var parser = new T();
            parser.Strings = new StringList(StringList.SplitLines(text));
            parser.ReparseText();
            return parser;
        }

        internal static string[] Complete(SyntaxParser parser, int line, int col, char key, CodeCompletionType type = CodeCompletionType.None)
        {
            var e = new CodeCompletionArgs { KeyChar = key, CompletionType = type };
            parser.CodeCompletion(parser.Strings[line], null, new Point(col, line), e);
            return e.Provider is IListMembers list ? list.Select(m => m.Name).ToArray() : new string[0];
        }

        internal static List<IRange> Outline(SyntaxParser parser)
        {
            var ranges = new List<IRange>();
            parser.Outline(ranges);
            return ranges;
        }

        [Fact]
        public void CssOutlinesRulesAndCompletesPropertyNames()
        {
            var parser = Parse<CssParser>("body {\n  background-color: #fff;\n}\n/* nav\n   bar */\n@media screen {\n  p { font-size: 12px;\n}\n.menu {\n  back\n}");
            var lines = Outline(parser).Select(r => (r.StartPoint.Y, r.EndPoint.Y)).ToList();
            // Rules (.menu nested in the @media block), the two-line comment fold; the @media block left open is reported.
            Assert.Contains((0, 2), lines);
            Assert.Contains((3, 4), lines);
            Assert.Contains((8, 10), lines);
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            Assert.NotEmpty(errors);
            Assert.Equal(new[] { "background-color" }, Complete(parser, 9, 6, 'k', CodeCompletionType.CompleteWord));
        }

        [Fact]
        public void CssEndsALastValueWithoutSemicolonAtTheClosingBrace()
        {
            var parser = Parse<CssParser>("a { color: red }");
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            Assert.Empty(errors);
        }

        [Fact]
        public void XmlCompletesElementsAttributesAndValuesFromSchema()
        {
            const string xsd = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">" +
                "<xs:simpleType name=\"Mode\"><xs:restriction base=\"xs:string\"><xs:enumeration value=\"fast\"/><xs:enumeration value=\"safe\"/></xs:restriction></xs:simpleType>" +
                "<xs:element name=\"config\"><xs:complexType><xs:sequence>" +
                "<xs:element name=\"server\" maxOccurs=\"unbounded\"><xs:complexType><xs:attribute name=\"host\" type=\"xs:string\"/><xs:attribute name=\"mode\" type=\"Mode\"/></xs:complexType></xs:element>" +
                "<xs:element name=\"log\" maxOccurs=\"1\"/></xs:sequence></xs:complexType></xs:element></xs:schema>";
            var parser = Parse<XmlParserWithSchema>("<config>\n  <server host=\"a\" mode=\"\" />\n  <\n  <server \n  <log/>\n</config>");
            parser.Schema = XmlSchema.Read(XmlReader.Create(new StringReader(xsd)), null);

            // After '<': the templates and the elements that may still come (log, at most once and already there further down, not).
            string[] elements = Complete(parser, 2, 3, '<');
            Assert.Contains("server", elements);
            Assert.Contains("<!--", elements);
            Assert.DoesNotContain("log", elements);
            // In the unclosed tag: its attributes; inside a value: the enumeration.
            Assert.Equal(new[] { "host", "mode" }, Complete(parser, 3, 10, ' '));
            Assert.Equal(new[] { "fast", "safe" }, Complete(parser, 1, 25, '"'));
        }
    }
}

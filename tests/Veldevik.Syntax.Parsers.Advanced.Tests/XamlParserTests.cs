using System.Drawing;
using System.Linq;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.XAML;
using Xunit;

namespace Veldevik.Syntax.Parsers.Advanced.Tests
{
    public class XamlParserTests
    {
        private const string Wpf =
            "<Window xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
            "        xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">\n" +
            "  <Grid>\n" +
            "    <Button HorizontalAlignment=\"\" Content=\"{Binding }\" />\n" +
            "    <\n" +
            "    <TextBox \n" +
            "  </Grid>\n" +
            "</Window>";

        private const string Maui =
            "<ContentPage xmlns=\"http://schemas.microsoft.com/dotnet/2021/maui\"\n" +
            "             xmlns:x=\"http://schemas.microsoft.com/winfx/2009/xaml\">\n" +
            "  <VerticalStackLayout>\n" +
            "    <Label HorizontalTextAlignment=\"\" Text=\"{Binding }\" />\n" +
            "    <\n" +
            "    <Entry \n" +
            "  </VerticalStackLayout>\n" +
            "</ContentPage>";

        internal static string[] Complete(XAMLParser parser, int line, int col, char key)
        {
            var e = new CodeCompletionArgs { KeyChar = key };
            parser.CodeCompletion(parser.Strings[line], null, new Point(col, line), e);
            return e.Provider is IListMembers list ? list.Select(m => m.Name).ToArray() : new string[0];
        }

        private static XAMLParser Parse(string text)
        {
            var parser = new XAMLParser();
            parser.Strings = new StringList(StringList.SplitLines(text));
            parser.ReparseText();
            return parser;
        }

        [Theory]
        [InlineData(Wpf, false, "Button", "TextBox", "TextChanged", "Stretch", "HorizontalAlignment", "Path")]
        [InlineData(Maui, true, "Label", "Entry", "Completed", "End", "HorizontalTextAlignment", "Path")]
        public void CompletesElementsAttributesAndValues(string text, bool maui, string element, string attrOwner, string attribute, string value, string attrName, string bindingParam)
        {
            XAMLParser parser = Parse(text);
            Assert.Equal(maui, parser.UseMaui);
            Assert.Equal("x", parser.Namespaces.Keys.Single(k => k.Length > 0));

            // '<' on an empty line: element names, the x: prefix and the templates.
            string[] elements = Complete(parser, 4, 5, '<');
            Assert.Contains(element, elements);
            Assert.Contains("x", elements);
            Assert.Contains("!--", elements);

            // ' ' after an element name: its attributes, events and the attached-property owners.
            string[] attributes = Complete(parser, 5, 4 + attrOwner.Length + 2, ' ');
            Assert.Contains(attribute, attributes);
            Assert.Contains("Grid", attributes);
            Assert.DoesNotContain(element, attributes.Where(a => a == "Button" || a == "Label"));

            // Inside an enumeration attribute's quotes: its values.
            int quote = parser.Strings[3].IndexOf(attrName + "=\"") + attrName.Length + 2;
            Assert.Contains(value, Complete(parser, 3, quote, '"'));

            // After a markup extension's name: its parameters.
            Assert.Contains(bindingParam, Complete(parser, 3, parser.Strings[3].IndexOf("{Binding ") + 9, ' '));
            Assert.Contains("Binding", Complete(parser, 3, parser.Strings[3].IndexOf("{Binding ") + 1, '{'));

            // '>' ending a start tag that has no end tag yet: the end tag, once.
            parser.Strings[5] = "    <" + attrOwner + ">";
            parser.ReparseText();
            Assert.Equal(new[] { "|</" + attrOwner + ">" }, Complete(parser, 5, parser.Strings[5].Length, '>'));
        }
    }
}

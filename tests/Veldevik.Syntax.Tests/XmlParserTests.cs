using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Veldevik.Syntax.Tests
{
    public class XmlParserTests
    {
        [Fact]
        public void BuildsElementsWithAttributesAndReportsUnclosedTags()
        {
            var parser = new XmlParser();
            parser.Strings.Text = "<root a=\"1\">\n  <!-- open\n  -->\n  <item>t</item>\n  <open>\n</root>";
            parser.ReparseText();

            var root = parser.SyntaxTree.Root.ChildList.Single();
            Assert.Equal("root", root.Name);
            Assert.Equal("1", root.FindNode(XmlNodeType.Attribute).ChildList.Single().GetAttrValue(XmlNodeType.AttributeValue.ToString()));
            var item = root.ChildList.Single(n => n.Name == "item");
            Assert.NotNull(item.FindNode(XmlNodeType.CloseTag));
            Assert.Contains(root.ChildList, n => n.NodeType == XmlNodeType.Comment && n.Range.EndPoint.Y == 2);
            Assert.Equal(5, root.Range.EndPoint.Y);

            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            Assert.Equal(4, Assert.Single(errors).Position.Y);
        }
    }
}

using System.ComponentModel;
using System.Drawing;
using System.Xml.Schema;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// An <see cref="XmlParser"/> that completes elements, attributes and enumerated values from
    /// an XML schema (<see cref="XmlRepository"/>).
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class XmlParserWithSchema : XmlParser
    {
        /// <summary>
        /// Gets or sets the schema; a schema not compiled yet is compiled when set.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public XmlSchema Schema
        {
            get
            {
                return (CompletionRepository as IXmlRepository)?.Schema;
            }

            set
            {
                if (value != null && !value.IsCompiled)
                {
                    var set = new XmlSchemaSet();
                    set.Add(value);
                    set.Compile();
                }

                if (CompletionRepository is IXmlRepository repository)
                    repository.Schema = value;
            }
        }

        /// <inheritdoc />
        public override ICodeCompletionRepository CreateRepository()
        {
            return new XmlRepository(CaseSensitive, SyntaxTree);
        }

        /// <summary>
        /// Builds the element tree; the root keeps no name, so element paths start at the document element.
        /// </summary>
        public override void ReparseText()
        {
            base.ReparseText();
            SyntaxTree.Root.Name = string.Empty;
        }

        /// <summary>
        /// Completes at the position through the repository: '&lt;' elements, ' ' attributes, a
        /// quote values; member lists and word completion take the node at the caret.
        /// </summary>
        public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
        {
            if (e.CompletionType == CodeCompletionType.None)
                e.CompletionType = e.KeyChar == '\0' ? CodeCompletionType.ListMembers : GetCompletionType(e.KeyChar);
            if (e.CompletionType == CodeCompletionType.None || !(CompletionRepository is IXmlRepository repository))
                return;
            repository.CodeCompletion(text ?? string.Empty, position, e, GetNodeAt(position));
        }

        /// <inheritdoc />
        public override CodeCompletionType GetCompletionType(char ch)
        {
            return ch == '"' || ch == '\'' ? CodeCompletionType.ListMembers : base.GetCompletionType(ch);
        }

        /// <summary>
        /// Parses a start tag; one not closed with '&gt;' gets the CloseTagExpected attribute where
        /// it ends, so the repository completes attributes up to there.
        /// </summary>
        protected override int ParseOpenTag()
        {
            ISyntaxNode parent = SyntaxTree.Current;
            int count = parent.ChildCount;
            int token = base.ParseOpenTag();
            if (parent.ChildCount > count)
            {
                ISyntaxNode node = parent.ChildList[count];
                if (node.FindAttribute(XmlLexerToken.Ltg.ToString()) == null)
                    node.AddAttribute(new SyntaxAttribute(node.Range.EndPoint, SyntaxConsts.CloseTagExpectedAttribute) { Range = new Veldevik.Common.Range(node.Range.EndPoint, node.Range.EndPoint) });
            }

            return token;
        }
    }
}

/*
 * The XML parser component served by the Eclipse LemMinX language server: colouring through the
 * TextMate XML grammar, completion, hover, diagnostics, definition, references and folding from
 * the server reached through XmlWorkspace. 053's XmlParserEmbedded derives from it.
 */
using System.ComponentModel;
using System.Drawing;

namespace Veldevik.Syntax.Parsers.Lsp.Xml
{
    /// <summary>
    /// Xml parser with the LemMinX server.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(XmlParser), "Images.XmlParser.Icon.bmp")]
    [DesignerCategory("Code")]
    public class XmlParser : LspParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlParser"/> class.
        /// </summary>
        public XmlParser()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlParser"/> class.
        /// </summary>
        public XmlParser(IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Gets the workspace of this parser.
        /// </summary>
        public new XmlWorkspace Workspace => (XmlWorkspace)base.Workspace;

        /// <inheritdoc/>
        protected override TextMateTokenizer CreateTokenizer()
        {
            var result = base.CreateTokenizer();
            result.LanguageExtension = ".xml";
            return result;
        }

        /// <inheritdoc/>
        protected override LspWorkspace CreateWorkspace() => new XmlWorkspace();
    }
}

/*
 * The XML language server workspace: documents of language "xml", the server located by
 * XmlServerLocator in the application-defined directory.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Xml
{
    /// <inheritdoc/>
    public class XmlWorkspace : LspWorkspace
    {
        /// <inheritdoc/>
        public XmlWorkspace()
        {
            ServerDeploymentOptions.Mode = ServerDeploymentMode.ApplicationDefined;
        }

        /// <inheritdoc/>
        protected override string LanguageID => "xml";

        /// <inheritdoc/>
        protected override ServerLocator CreateServerLocator() => new XmlServerLocator();
    }
}

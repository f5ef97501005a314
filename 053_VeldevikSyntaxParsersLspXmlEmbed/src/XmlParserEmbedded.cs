/*
 * Exposes the bundled LemMinX XML server as a parser component that can be placed in a designer.
 * Two static helpers let a host check for the server and install it into a folder before use, and
 * both pass their arguments straight to the bundle deployer. Parsing is left to the base parser,
 * except that the workspace factory here returns the embedded-mode workspace, which in turn
 * supplies the locator that deploys and starts the bundle.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using Veldevik.Lsp.Servers.Eclipse.Lemminx.Bundle;
using Veldevik.Syntax.Parsers.Lsp;

namespace Veldevik.Syntax.Parsers.Lsp.Xml.Embedded
{
    /// <summary>
    /// Xml parser with deployed Lemminx server.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(XmlParser),
        "Images.XmlParserEmbedded.Icon.bmp")]
    [DesignerCategory("Code")]
    public class XmlParserEmbedded : XmlParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlParserEmbedded"/> class.
        /// </summary>
        public XmlParserEmbedded()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlParserEmbedded"/> class.
        /// </summary>
        /// <param name="container">
        /// The container.
        /// </param>
        public XmlParserEmbedded(IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Determines whether the embedded server is deployed.
        /// </summary>
        /// <param name="targetDirectory">
        /// The server target directory.
        /// </param>
        /// <returns>
        /// <c>true</c> if the deployment exists in the specified destination folder;
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool IsServerDeployed(string? targetDirectory = null)
        {
            // The optional folder is passed on as is, so a null here reaches the deployer
            // unchanged.
            return EclipseLemminxBundleDeployer.IsDeployed(targetDirectory);
        }

        /// <summary>
        /// Deploys the server.
        /// </summary>
        /// <param name="progress">
        /// Progress indicator.
        /// </param>
        /// <param name="targetDirectory">
        /// The server target directory.
        /// </param>
        public static void DeployServer(IProgress<double> progress, string? targetDirectory = null)
        {
            // The argument order is swapped relative to this method's own signature: the deployer
            // takes the folder first and the progress sink second.
            EclipseLemminxBundleDeployer.Deploy(targetDirectory, progress);
        }

        /// <inheritdoc/>
        protected override LspWorkspace CreateWorkspace() => new XmlWorkspaceEmbedded();
    }
}

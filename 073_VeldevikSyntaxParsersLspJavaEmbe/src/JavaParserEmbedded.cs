/*
 * Exposes the bundled Java language server to host code in two ways. Two static members check for
 * and install the server in a folder by passing their arguments straight to
 * EclipseJdtBundleDeployer. The workspace factory override returns a JavaWorkspaceEmbedded, so
 * workspaces made for this parser start the bundled server. The static members touch no instance
 * state, so they can run before any parser is created, for example to install the server with
 * progress reporting ahead of first use.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using Veldevik.Lsp.Servers.Eclipse.Jdt.Bundle;

namespace Veldevik.Syntax.Parsers.Lsp.Java.Embedded
{
    /// <summary>
    /// Java parser with LSP server embedded into the .NET library.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(JavaParser), "Images.JavaParserEmbedded.Icon.bmp")]
    [DesignerCategory("Code")]
    public class JavaParserEmbedded : JavaParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JavaParserEmbedded"/> class.
        /// </summary>
        public JavaParserEmbedded()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JavaParserEmbedded"/> class with the specified container.
        /// </summary>
        /// <param name="container">The container to add the component to.</param>
        public JavaParserEmbedded(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Determines whether the server is deployed to the specified target directory.
        /// </summary>
        /// <param name="targetDirectory">
        /// The target directory to check for server deployment, or null to use the default location.
        /// </param>
        /// <returns>True if the server is deployed; otherwise, false.</returns>
        public static bool IsServerDeployed(string targetDirectory = null)
        {
            // The folder argument is passed through unchanged, including null, so the deployer
            // alone decides which default location a null check refers to.
            return EclipseJdtBundleDeployer.IsDeployed(targetDirectory);
        }

        /// <summary>
        /// Deploys the server to the specified target directory and reports the progress.
        /// </summary>
        /// <param name="progress">
        /// The object implementing <see cref="IProgress{Double}"/> to report deployment progress, or null.
        /// </param>
        /// <param name="targetDirectory">
        /// The target directory for server deployment, or null to use the default location.
        /// </param>
        public static void DeployServer(IProgress<double> progress, string targetDirectory = null)
        {
            // The deployer takes the folder first and the progress sink second, which is the
            // reverse of this method's parameters. Its return value is discarded here; the server
            // locator uses the same call's result to find the bundle path.
            EclipseJdtBundleDeployer.Deploy(targetDirectory, progress);
        }

        /// <inheritdoc/>
        protected override LspWorkspace CreateWorkspace()
        {
            // This override is what ties the parser to the bundled server: whenever the base
            // parser asks for a workspace, it gets the embedded variant instead of a plain
            // JavaWorkspace.
            return new JavaWorkspaceEmbedded();
        }
    }
}

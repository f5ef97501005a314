/*
 * Exposes a Python parser component whose workspaces use the pyls server bundled with the
 * assembly. Two static helpers forward to PylsBundleDeployer. One checks whether the bundle is
 * already unpacked, and the other unpacks it with optional progress. Both pass a null directory
 * straight through, so the deployer picks the default location. The parser itself only overrides
 * workspace creation, returning PythonWorkspaceEmbedded, which in turn supplies the locator that
 * can unpack the bundle and start it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Veldevik.Lsp.Servers.Palantir.Pyls.Bundle;
using Veldevik.Syntax.Parsers.Lsp;

namespace Veldevik.Syntax.Parsers.Lsp.Python.Embedded
{
    /// <summary>
    /// Represents a parser for the Python language with <i>embedded LSP server</i>.
    /// </summary>
    /// <remarks>
    /// <b>Note</b>, this class connects to the Pyls server bundle embedded in the assembly,
    /// which is usually deployed with a user's application, but requires additional efforts
    /// on the developer's part. Although the pyls server bundle will be deployed with the
    /// application, it is the responsibility of the <i>developer</i> to care, the embedded
    /// LSP server is deployed and/or updated for the syntax editor to work.
    /// <para>See the <see cref="PythonParserEmbedded.DeployServer(IProgress{double},String)"/>,
    /// as well as the <see cref="WorkspaceOptions.ServerDeploymentOptions"/> for details on
    /// deploying the LSP server.
    /// </para>
    /// </remarks>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(PythonParserEmbedded), "Images.PythonParserEmbedded.Icon.bmp")]
    [DesignerCategory("Code")]
    public class PythonParserEmbedded : PythonParser
    {
        /// <summary>
        /// Initializes a new instance of the PythonParserEmbedded class with the default Python syntax options.
        /// </summary>
        public PythonParserEmbedded()
            : this(null)
        {
            // The chained call passes a null container to the base constructor, and only then are
            // the default Python syntax options assigned. The container overload below does not
            // assign Options, so it keeps whatever the base constructor sets.
            Options = DefaultPythonSyntaxOptions;
        }

        /// <summary>
        /// Initializes a new instance of the PythonParserEmbedded class with the specified container.
        /// </summary>
        /// <remarks>
        /// This constructor is used when a specific <paramref name="container" /> is provided, and
        /// it calls the base constructor with the passed container. This is useful when the syntax
        /// parser is part of a component container and needs a specific container context for its
        /// operation.
        /// </remarks>
        /// <param name="container">
        /// The component container where the PythonParserEmbedded will be hosted.
        /// </param>
        public PythonParserEmbedded(IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Determines whether the Python server (pyls) is deployed in the specified target directory.
        /// </summary>
        /// <param name="targetDirectory">
        /// The directory to check for the deployment of the Python server (pyls). Defaults to
        /// <c>null</c>, which will use a default directory for checking.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if the Python server (pyls) is deployed in the specified target directory
        /// or the default directory if none is specified; otherwise, returns <c>false</c>.
        /// </returns>
        /// <remarks>
        /// This method checks if the Python server (pyls) is deployed in the given directory. If no
        /// directory is specified, it will use a default directory for the check. It returns <c>true</c>
        /// if the server is found, and <c>false</c> if it is not.
        /// </remarks>
        public static bool IsServerDeployed(string? targetDirectory = null)
        {
            // The check is delegated unchanged, including a null directory, so the deployer
            // decides which default location to inspect. The method is static, so it can be called
            // before any parser or workspace exists, for example to decide whether DeployServer is
            // needed.
            return PylsBundleDeployer.IsDeployed(targetDirectory);
        }

        /// <summary>
        /// Deploys a Python server to a specified directory with optional progress reporting.
        /// </summary>
        /// <param name="progress">
        /// An optional progress interface to report the deployment progress. Can be <c>null</c>.
        /// </param>
        /// <param name="targetDirectory">
        /// The directory where the Python server will be deployed. Defaults to <c>null</c>,
        /// which means a default directory will be used.
        /// </param>
        /// <remarks>
        /// This method deploys a Python server to the specified target directory or to a default
        /// directory if none is specified. The <paramref name="progress" /> parameter allows for
        /// progress reporting during the deployment process.
        /// </remarks>
        public static void DeployServer(IProgress<double>? progress, string? targetDirectory = null)
        {
            // The arguments reach the deployer in the opposite order from this method's
            // parameters: directory first, then progress. The deployment result is discarded here,
            // while the embedded locator reads its MainScriptFileName. A null progress is passed
            // through as is, which is also how the locator calls it.
            PylsBundleDeployer.Deploy(targetDirectory, progress);
        }

        /// <inheritdoc/>
        protected override LspWorkspace CreateWorkspace()
        {
            // A new embedded workspace is created on every call. Its constructor sets the
            // UseIfAvailable deployment mode and supplies the embedded locator, so this override
            // is the only link between the parser and the bundled server.
            return new PythonWorkspaceEmbedded();
        }
    }
}

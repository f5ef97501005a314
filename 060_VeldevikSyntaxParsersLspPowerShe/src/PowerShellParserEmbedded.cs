/*
 * Connects an embedded PowerShell Editor Services server to the parser. The parser creates a
 * workspace that marks server deployment as embedded. That workspace supplies a locator which
 * unpacks the bundle and builds start information from the bundle's main script. Static helpers
 * let a caller check for the server and unpack it ahead of time with progress, because the
 * locator's own unpacking reports no progress.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Diagnostics;
using System.Drawing;

using Veldevik.Syntax.Parsers.Lsp;
using Veldevik.Lsp.Servers.Microsoft.PowerShell;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell.Embedded
{
    /// <summary>
    /// A PowerShell syntax parser that uses embedded PowerShell Editor Services
    /// language server.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(PowerShellParser), "Images.PowerShellParserEmbedded.Icon.bmp")]
    [DesignerCategory("Code")]
    public class PowerShellParserEmbedded : PowerShellParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PowerShellParserEmbedded"/> class.
        /// </summary>
        public PowerShellParserEmbedded()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerShellParserEmbedded"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public PowerShellParserEmbedded(IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Determines whether PowerShell Editor Services language server has been deployed
        /// into specified directory.
        /// </summary>
        /// <param name="targetDirectory">The target directory to check for this server.</param>
        /// <returns>
        /// <see langword="true"/> if server has been deployed; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool IsServerDeployed(string targetDirectory = null)
        {
            // The directory, including null, is handed on unchanged, so what a null directory
            // means is left to the deployer.
            return PowerShellEditorServicesBundleDeployer.IsDeployed(targetDirectory);
        }

        /// <summary>
        /// Deploys the PowerShell Editor Services language server
        /// into specified directory.
        /// </summary>
        /// <param name="progress">A given progress.</param>
        /// <param name="targetDirectory">The target directory to deploy this server.</param>
        public static void DeployServer(IProgress<double> progress, string targetDirectory = null)
        {
            // The deployer takes the directory first and progress second, the reverse of this
            // method's parameters, and the returned bundle is discarded here.
            PowerShellEditorServicesBundleDeployer.Deploy(targetDirectory, progress);
        }

        /// <inheritdoc/>
        protected override LspWorkspace CreateWorkspace()
        {
            // Each call returns a new workspace, and the choice of an embedded server is made in
            // that workspace's constructor.
            return new PowerShellWorkspaceEmbedded();
        }
    }

    /// <summary>
    /// Finds PowerShell Editor Services language server in embedded resources.
    /// </summary>
    public class PowerShellServerLocatorEmbedded : PowerShellServerLocator
    {
        /// <inheritdoc/>
        protected override ProcessStartInfo DeployEmbeddedServer(string targetDirectory)
        {
            // No progress reporter is passed on this path, and the returned bundle is kept only to
            // find its main script.
            var bundle = PowerShellEditorServicesBundleDeployer.Deploy(targetDirectory, null);
            // The start information points at the main script inside the unpacked bundle, so the
            // server runs from the target directory.
            return GetProcessStartInfo(bundle.MainScriptFileName);
        }
    }

    /// <summary>
    /// A PowerShell workspace that uses embedded PowerShell Editor Services
    /// language server.
    /// </summary>
    public class PowerShellWorkspaceEmbedded : PowerShellWorkspace
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PowerShellWorkspaceEmbedded"/> class.
        /// </summary>
        public PowerShellWorkspaceEmbedded()
        {
            // Marks this workspace's deployment options as embedded, to pair with the locator
            // returned below.
            ServerDeploymentOptions.Mode = ServerDeploymentMode.Embedded;
        }

        /// <inheritdoc/>
        protected override ServerLocator CreateServerLocator()
        {
            // This locator's override unpacks the embedded bundle instead of looking for an
            // installed server.
            return new PowerShellServerLocatorEmbedded();
        }
    }
}

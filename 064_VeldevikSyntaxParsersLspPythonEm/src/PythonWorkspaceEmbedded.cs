/*
 * Provides the workspace that PythonParserEmbedded creates for each parser. Its constructor sets
 * the server deployment mode to UseIfAvailable, and it returns the embedded locator so the bundled
 * pyls server can be unpacked and started.
 */
using System;
using System.Linq;

namespace Veldevik.Syntax.Parsers.Lsp.Python.Embedded
{
    /// <summary>
    /// Represents a workspace for Python code editing with embedded LSP server.
    /// </summary>
    /// <remarks>
    /// This class inherits from <see cref="PythonWorkspace"/> and encapsulates a workspace environment specifically
    /// designed for Python language support. It enhances the standard Python workspace by including
    /// an embedded LSP server within the package for an updated version of the Python language.
    /// The package deployment isn't performed automatically. It's the developer's responsibility to ensure
    /// the package is deployed and that updates occur to guarantee the Python language features
    /// work properly. See the <see cref="PythonParserEmbedded.DeployServer(IProgress{double},String)"/> for
    /// details on deploying the LSP server.
    /// </remarks>
    public class PythonWorkspaceEmbedded : PythonWorkspace
    {
        /// <summary>
        /// Initializes a new instance of the PythonWorkspaceEmbedded class and sets the deployment
        /// options for the server.
        /// </summary>
        public PythonWorkspaceEmbedded()
        {
            // Only this constructor assigns the mode, so every workspace created by
            // PythonParserEmbedded.CreateWorkspace starts with UseIfAvailable rather than the base
            // workspace's setting.
            ServerDeploymentOptions.Mode = ServerDeploymentMode.UseIfAvailable;
        }

        /// <inheritdoc/>
        protected override ServerLocator CreateServerLocator()
        {
            // Returning the embedded locator instead of the base one is what routes embedded
            // deployment to PylsBundleDeployer. A new locator is created on each call.
            return new PythonServerLocatorEmbedded();
        }
    }
}

/*
 * Supplies a server locator whose embedded-deployment step unpacks the bundled pyls server and
 * builds the process start info from its main script.
 */
using System.Diagnostics;
using Veldevik.Lsp.Servers.Palantir.Pyls.Bundle;

namespace Veldevik.Syntax.Parsers.Lsp.Python.Embedded
{
    /// <summary>
    /// Provides functionality for locating and deploying the Python server embedded in the assembly.
    /// </summary>
    /// <remarks>
    /// This class extends the functionalities of PythonServerLocator by including the ability to deploy an embedded
    /// Python server. The embedded server is stored in the assembly and can be deployed as needed by the application.
    /// </remarks>
    public class PythonServerLocatorEmbedded : PythonServerLocator
    {
        /// <inheritdoc/>
        protected override ProcessStartInfo? DeployEmbeddedServer(string? targetDirectory)
        {
            // No progress is reported because null is passed for it, and the deployer runs on
            // every call to this override. The returned bundle's MainScriptFileName becomes the
            // script that the start info launches.
            return GetProcessStartInfo(PylsBundleDeployer.Deploy(targetDirectory, null).MainScriptFileName);
        }
    }
}

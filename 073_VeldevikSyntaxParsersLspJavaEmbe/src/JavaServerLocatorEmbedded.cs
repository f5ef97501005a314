using System.Diagnostics;

using Veldevik.Lsp.Servers.Eclipse.Jdt.Bundle;

namespace Veldevik.Syntax.Parsers.Lsp.Java.Embedded
{
    /// <summary>
    /// Locates the start information for the embedded JDT.LS server.
    /// </summary>
    public class JavaServerLocatorEmbedded : JavaServerLocator
    {
        /// <inheritdoc/>
        protected override ProcessStartInfo DeployEmbeddedServer(string targetDirectory)
        {
            // Deploy Eclipse JDT Bundle to target directory.
            var server = EclipseJdtBundleDeployer.Deploy(targetDirectory, null);

            // Create the process start information.
            return GetProcessStartInfo(server.BundlePath);
        }
    }
}

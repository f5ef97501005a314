/*
 * Builds the server start details by deploying the bundle on demand and launching the server from
 * where it lands.
 */
using System;
using System.Diagnostics;

using Veldevik.Lsp.Servers.Eclipse.Lemminx.Bundle;

namespace Veldevik.Syntax.Parsers.Lsp.Xml.Embedded
{
    /// <summary>
    /// Implements a class for location of an embedded server.
    /// </summary>
    /// <seealso cref="XmlServerLocator" />
    public class XmlServerLocatorEmbedded : XmlServerLocator
    {
        /// <inheritdoc />
        protected override ProcessStartInfo DeployEmbeddedServer(string? targetDirectory)
        {
            // No progress sink is given, and only the bundle path of the deploy result is kept.
            var bundlePath = EclipseLemminxBundleDeployer.Deploy(targetDirectory, null)
                .BundlePath;
            return GetProcessStartInfo(bundlePath);
        }
    }
}

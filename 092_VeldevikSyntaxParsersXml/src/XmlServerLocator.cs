/*
 * Starts the LemMinX server: `java -jar org.eclipse.lemminx-0.16.2-uber.jar` in the server
 * directory (the application-defined one, or where 053's embedded locator deploys the bundle).
 * The server needs java on PATH; system and embedded modes are not served by this locator.
 */
using System;
using System.Diagnostics;
using System.IO;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Lsp.Xml
{
    /// <inheritdoc/>
    public class XmlServerLocator : ServerLocator
    {
        /// <summary>
        /// The file name of the server jar.
        /// </summary>
        public const string ServerJarFileName = "org.eclipse.lemminx-0.16.2-uber.jar";

        /// <inheritdoc/>
        protected override ProcessStartInfo DeployEmbeddedServer(string targetDirectory)
        {
            throw new NotSupportedException(
                "Embedded deployment is not supported by XmlParser. Please use Veldevik.Syntax.Parsers.Lsp.Xml.Embedded.XmlParserEmbedded instead.");
        }

        /// <inheritdoc/>
        protected override ProcessStartInfo LocateSystemServer()
        {
            throw new NotSupportedException("System deployment is not supported by XmlParser.");
        }

        /// <inheritdoc/>
        protected override ProcessStartInfo LocateApplicationDefinedServer(string applicationDefinedServerDirectory)
        {
            return GetProcessStartInfo(applicationDefinedServerDirectory);
        }

        /// <summary>
        /// Gets the start info of the server in the given directory.
        /// </summary>
        protected virtual ProcessStartInfo GetProcessStartInfo(string serverDirectory)
        {
            if (!File.Exists(Path.Combine(serverDirectory, ServerJarFileName)))
                throw new FileNotFoundException(string.Format("LSP server was not found at '{0}'.", serverDirectory));

            if (CommandLinePathResolver.TryGetFullPathForCommand("java") is null)
                throw new InvalidOperationException("'java' command not found on PATH. Java 11 or later is required for the LSP server to work.");

            return new ProcessStartInfo("java", "-jar " + ServerJarFileName)
            {
                WorkingDirectory = serverDirectory,
            };
        }
    }
}

/*
 * Decides how the Java language server process is started. Only the application-defined mode is
 * supported: it launches the local java command in the given server directory. The embedded and
 * system modes throw NotSupportedException.
 */
using System;
using System.Diagnostics;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Lsp.Java
{
    /// <inheritdoc/>
    public class JavaServerLocator : ServerLocator
    {
        /// <inheritdoc/>
        protected override ProcessStartInfo DeployEmbeddedServer(string targetDirectory)
        {
            throw new NotSupportedException(
                    ErrorMessages.EmbeddedDeploymentNotSupported);
        }

        /// <inheritdoc/>
        protected override ProcessStartInfo? LocateSystemServer()
        {
            throw new NotSupportedException(ErrorMessages.SystemDeploymentNotSupported);
        }

        /// <inheritdoc/>
        protected override ProcessStartInfo? LocateApplicationDefinedServer(
            string applicationDefinedServerDirectory)
        {
            return GetProcessStartInfo(applicationDefinedServerDirectory);
        }

        /// <summary>
        /// Gets the process start information. Can be overriden by derived parsers.
        /// </summary>
        protected virtual ProcessStartInfo? GetProcessStartInfo(string serverDirectory)
        {
            // Fails early with InvalidOperationException when java cannot be found on PATH,
            // instead of returning start information for a command that could not run.
            if (CommandLinePathResolver.TryGetFullPathForCommand("java") is null)
            {
                throw new InvalidOperationException(
                    "'java' command not found on PATH. Java 11 or later is requred for the LSP server to work.");
            }

            // The jar and configuration paths are relative, so they resolve against
            // WorkingDirectory, which must be the server directory. -Xmx1G caps the server's heap
            // at one gigabyte.
            return new ProcessStartInfo(
                "java", // Command
                "-Declipse.application=org.eclipse.jdt.ls.core.id1 -Dosgi.bundles.defaultStartLevel=4 -Declipse.product=org.eclipse.jdt.ls.core.product -Dlog.level=ALL -noverify -Xmx1G -jar ./plugins/org.eclipse.equinox.launcher_1.6.100.v20201223-0822.jar  -configuration ./config_win --add-modules=ALL-SYSTEM --add-opens java.base/java.util=ALL-UNNAMED --add-opens java.base/java.lang=ALL-UNNAMED") // Args
                {
                    WorkingDirectory = serverDirectory,
                };
        }
    }
}

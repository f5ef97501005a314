/*
 * Locates the PowerShell language server only in a directory the application supplies; embedded
 * and system-wide deployment always throw NotSupportedException. The server is the start script at
 * a fixed relative path under that directory, and GetProcessStartInfo can be overridden to change
 * how it is launched.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    public class PowerShellServerLocator : ServerLocator
    {
        protected override ProcessStartInfo DeployEmbeddedServer(string targetDirectory)
        {
            throw new NotSupportedException("Embedded deployment is not supported by PowerShellParser. Please use Veldevik.Syntax.Parsers.PowerShell.Embedded.PowerShellParserEmbedded instead.");
        }

        protected override ProcessStartInfo LocateSystemServer()
        {
            throw new NotSupportedException("System deployment is not supported by PowerShellParser.");
        }

        protected override ProcessStartInfo LocateApplicationDefinedServer(string applicationDefinedServerDirectory)
        {
            return GetProcessStartInfo(GetServerPath(applicationDefinedServerDirectory));
        }

        protected virtual ProcessStartInfo GetProcessStartInfo(string fileName)
            => new ProcessStartInfo(fileName);

        private static string GetServerPath(string directory)
        {
            // The path is checked before use, and if the script is absent, a FileNotFoundException
            // names the directory where it was expected.
            var serverPath = Path.Combine(directory, "PowerShellEditorServices", "PowerShellEditorServices", "Start-EditorServices.ps1");

            if (!File.Exists(serverPath))
            {
                throw new FileNotFoundException(string.Format("LSP server was not found at '{0}'.", Path.GetDirectoryName(serverPath)));
            }

            return serverPath;
        }
    }
}

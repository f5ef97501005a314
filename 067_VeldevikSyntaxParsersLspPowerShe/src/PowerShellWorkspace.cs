/*
 * PowerShell language server workspace. The server (PowerShell Editor Services) is found by
 * PowerShellServerLocator in an application-defined directory and started by a
 * PowerShellServerManager, which runs its start script under PowerShell and connects to it over
 * the named pipe the script reports. Referenced assemblies are loaded into the server session and
 * external variables declared there; changing either restarts the server. The manager, with its
 * session directory and process, lives until the last parser disconnects.
 */
using System;
using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    /// <inheritdoc/>
    public class PowerShellWorkspace : LspWorkspace
    {
        private PowerShellServerManager serverManager;
        private string[] referencedAssemblies = Array.Empty<string>();
        private IReadOnlyList<ExternalVariable> externalVariables = Array.Empty<ExternalVariable>();

        /// <inheritdoc/>
        public PowerShellWorkspace()
        {
            // Matches PowerShellServerLocator, which throws for the embedded and system modes.
            ServerDeploymentOptions.Mode = ServerDeploymentMode.ApplicationDefined;
        }

        /// <summary>
        /// Gets or sets the paths of the assemblies loaded into the server's session.
        /// </summary>
        public string[] ReferencedAssemblies
        {
            get => referencedAssemblies;
            set
            {
                referencedAssemblies = value ?? Array.Empty<string>();
                ResetLanguageServer();
            }
        }

        /// <summary>
        /// Gets or sets the variables the host defines outside of the script.
        /// </summary>
        public IReadOnlyList<ExternalVariable> ExternalVariables
        {
            get => externalVariables;
            set
            {
                externalVariables = value ?? Array.Empty<ExternalVariable>();
                ResetLanguageServer();
            }
        }

        /// <inheritdoc/>
        protected override string LanguageID => "powershell";

        /// <inheritdoc/>
        protected override ServerLocator CreateServerLocator()
            => new PowerShellServerLocator();

        /// <inheritdoc/>
        protected override ServerProcess CreateServerProcess()
        {
            // The locator gives the start script; the manager runs it and returns the pipe
            // connection to the server it starts.
            string mainScriptFileName = CreateServerLocator().GetServerStartInfo(ServerDeploymentOptions).FileName;
            if (serverManager == null)
                serverManager = new PowerShellServerManager();
            return serverManager.StartLspServer(mainScriptFileName, referencedAssemblies, externalVariables);
        }

        /// <inheritdoc/>
        protected override void OnAllParsersDisconnected()
        {
            base.OnAllParsersDisconnected();
            Common.Utilities.Dispose(ref serverManager);
        }
    }
}

/*
 * LSP workspace for Python that starts the server found by PythonServerLocator, with system
 * deployment as the default mode. It keeps one setting in step with the server. Whenever
 * CodeStyleChecksEnabled changes, and once after the language client initializes, it sends a
 * didChangeConfiguration notification that turns the pylsp pycodestyle and pylint plugins on or off
 * together.
 */
using Veldevik.Syntax;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;

namespace Veldevik.Syntax.Parsers.Lsp.Python
{
    /// <inheritdoc />
    public class PythonWorkspace : LspWorkspace
    {
        /// <summary>
        /// Starts false, so the first configuration sent disables both plugins.
        /// </summary>
        private bool codeStyleChecksEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonWorkspace"/> class.
        /// </summary>
        public PythonWorkspace()
        {
            ServerDeploymentOptions.Mode = ServerDeploymentMode.System;
        }

        /// <summary>
        /// Gets or sets a value indicating whether <b>python-language-code</b>
        /// analyzes code style violations.
        /// </summary>
        public bool CodeStyleChecksEnabled
        {
            get => codeStyleChecksEnabled;
            set
            {
                // Assigning the value it already has sends nothing to the server.
                if (codeStyleChecksEnabled == value)
                    return;
                codeStyleChecksEnabled = value;
                // The current value is also sent in OnLanguageClientInitialized, so the server
                // gets the setting at that point as well.
                UpdateServerConfiguration();
            }
        }

        /// <inheritdoc />
        protected override string LanguageID => "python";

        /// <inheritdoc />
        protected override ServerLocator CreateServerLocator()
        {
            return new PythonServerLocator();
        }

        /// <inheritdoc />
        protected override void OnLanguageClientInitialized()
        {
            base.OnLanguageClientInitialized();
            // The base runs first, so the settings go out after its initialization has finished.
            UpdateServerConfiguration();
        }

        private void UpdateServerConfiguration()
        {
            // Sends, for example,
            // {"pylsp":{"plugins":{"pycodestyle":{"enabled":true},"pylint":{"enabled":true}}}},
            // with the same value for both plugins.
            bool codeStyleChecksEnabled = CodeStyleChecksEnabled;
            LanguageClient.DidChangeConfiguration(new DidChangeConfigurationParams()
            {
                Settings = JObject.FromObject(new
                {
                    pylsp = new
                    {
                        plugins = new
                        {
                            pycodestyle = new
                            {
                                enabled = codeStyleChecksEnabled,
                            },
                            pylint = new
                            {
                                enabled = codeStyleChecksEnabled,
                            },
                        },
                    },
                }),
            });
        }
    }
}

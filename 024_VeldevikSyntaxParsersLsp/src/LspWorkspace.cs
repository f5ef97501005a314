/*
 * One language server shared by the parsers connected to it. The server is started on the first
 * use of LanguageClient: the locator from CreateServerLocator turns ServerDeploymentOptions into a
 * start info, CreateServerProcess starts it, and the language client initializes it with the
 * workspace root and initialization options. Diagnostics the server publishes are kept per file
 * and passed to the parsers whose file they are about. When the last parser disconnects, the
 * server is shut down; ResetLanguageServer restarts it and reopens the parsers' documents.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Represents the LSP server and the documents of the parsers connected to it.
    /// </summary>
    public abstract class LspWorkspace
    {
        private static readonly TimeSpan InitializeTimeout = TimeSpan.FromSeconds(60);

        private readonly object sync = new object();
        private readonly List<LspParser> parsers = new List<LspParser>();
        private readonly Dictionary<string, Container<Diagnostic>> diagnostics =
            new Dictionary<string, Container<Diagnostic>>(StringComparer.Ordinal);

        private ServerLocator? serverLocator;
        private ServerProcess? serverProcess;
        private LanguageClient? languageClient;
        private bool startFailed;

        /// <summary>
        /// Initializes a new instance of the <see cref="LspWorkspace"/> class.
        /// </summary>
        protected LspWorkspace()
        {
            ServerDeploymentOptions = new ServerDeploymentOptions(() => languageClient != null);
        }

        /// <summary>
        /// Gets the options telling where the server is taken from; they can be changed only before
        /// the server is started.
        /// </summary>
        public ServerDeploymentOptions ServerDeploymentOptions { get; }

        /// <summary>
        /// Gets the language client connected to the server, starting the server on first use;
        /// <see langword="null"/> when the server could not be started.
        /// </summary>
        public LanguageClient? LanguageClient
        {
            get
            {
                lock (sync)
                {
                    if (languageClient == null && !startFailed)
                        StartLanguageServer();
                    return languageClient;
                }
            }
        }

        /// <summary>
        /// Gets the LSP language identifier of the documents ("c", "python" ...).
        /// </summary>
        protected internal abstract string LanguageID { get; }

        /// <summary>
        /// Gets the initialization options sent to the server.
        /// </summary>
        protected virtual object? InitializationOptions => null;

        /// <summary>
        /// Gets the workspace root directory sent to the server: by default the directory of the
        /// first connected parser's file.
        /// </summary>
        protected virtual string? WorkspaceRoot
        {
            get
            {
                string? fileName;
                lock (sync)
                    fileName = parsers.Select(x => x.GetFileName()).FirstOrDefault(x => x != null);
                return fileName == null ? null : Path.GetDirectoryName(Path.GetFullPath(fileName));
            }
        }

        /// <summary>
        /// Connects a parser to this workspace.
        /// </summary>
        public virtual void ConnectParser(LspParser parser)
        {
            lock (sync)
            {
                if (!parsers.Contains(parser))
                    parsers.Add(parser);
            }
        }

        /// <summary>
        /// Disconnects a parser, closing its document; the server is shut down with the last one.
        /// </summary>
        public virtual void DisconnectParser(LspParser parser)
        {
            bool last;
            lock (sync)
            {
                if (!parsers.Remove(parser))
                    return;
                last = parsers.Count == 0;

                string? fileName = parser.GetFileName();
                if (languageClient != null && fileName != null && !parsers.Any(x => x.GetFileName() == fileName))
                {
                    languageClient.TextDocument.DidCloseTextDocument(new DidCloseTextDocumentParams
                    {
                        TextDocument = new TextDocumentIdentifier(DocumentUri.FromFileSystemPath(fileName)),
                    });
                }
            }

            if (last)
                OnAllParsersDisconnected();
        }

        /// <summary>
        /// Passes the diagnostics kept for the parser's file to the parser.
        /// </summary>
        public virtual void PublishDiagnosticsToParser(LspParser parser)
        {
            string? fileName = parser.GetFileName();
            if (fileName == null)
                return;

            Container<Diagnostic>? fileDiagnostics;
            lock (sync)
                diagnostics.TryGetValue(GetKey(fileName), out fileDiagnostics);
            if (fileDiagnostics != null)
                Deliver(parser, fileDiagnostics);
        }

        private static void Deliver(LspParser parser, Container<Diagnostic> fileDiagnostics)
        {
            try
            {
                parser.OnPublishDiagnostics(fileDiagnostics);
            }
            catch (InvalidOperationException)
            {
                // The parser has no text yet (its file name came first): the diagnostics stay kept,
                // and the server publishes again when the text is sent.
            }
        }

        /// <summary>
        /// Gets the document of the connected parser that edits the given file.
        /// </summary>
        public virtual LspDocument? TryGetDocumentByFileName(string fileName)
        {
            LspParser? parser;
            lock (sync)
                parser = parsers.FirstOrDefault(x => x.GetFileName() is string name && GetKey(name) == GetKey(fileName));
            return parser?.Document;
        }

        /// <summary>
        /// Creates the locator that finds or deploys the server.
        /// </summary>
        protected abstract ServerLocator CreateServerLocator();

        /// <summary>
        /// Creates the server process: by default the executable the locator gives, over stdio.
        /// </summary>
        protected virtual ServerProcess CreateServerProcess()
        {
            if (serverLocator == null)
                serverLocator = CreateServerLocator();
            return new StdioServerProcess(NullLoggerFactory.Instance, serverLocator.GetServerStartInfo(ServerDeploymentOptions));
        }

        /// <summary>
        /// Called when the language client has initialized the server.
        /// </summary>
        protected virtual void OnLanguageClientInitialized()
        {
        }

        /// <summary>
        /// Called when the last parser has disconnected; shuts the server down.
        /// </summary>
        protected virtual void OnAllParsersDisconnected()
        {
            StopLanguageServer();
        }

        /// <summary>
        /// Stops the server and starts it again for the connected parsers, which reopen their
        /// documents.
        /// </summary>
        protected void ResetLanguageServer()
        {
            LspParser[] connected;
            lock (sync)
            {
                StopLanguageServer();
                connected = parsers.ToArray();
            }

            foreach (var parser in connected)
                parser.Prepare(null, null, null, false, PrepareReason.Source);
        }

        /// <summary>
        /// Keeps published diagnostics and passes them to the parsers of their file.
        /// </summary>
        protected virtual void OnPublishDiagnostics(PublishDiagnosticsParams value)
        {
            string key = GetKey(value.Uri.GetFileSystemPath());
            LspParser[] targets;
            lock (sync)
            {
                diagnostics[key] = value.Diagnostics;
                targets = parsers.Where(x => x.GetFileName() is string name && GetKey(name) == key).ToArray();
            }

            foreach (var parser in targets)
            {
                Deliver(parser, value.Diagnostics);
            }
        }

        private static string GetKey(string fileName)
        {
            string path = Path.GetFullPath(fileName);
            return Path.DirectorySeparatorChar == '\\' ? path.ToUpperInvariant() : path;
        }

        private void StartLanguageServer()
        {
            ServerProcess? process = null;
            LanguageClient? client = null;
            try
            {
                process = CreateServerProcess();
                process.StartAsync().GetAwaiter().GetResult();

                string? root = WorkspaceRoot;
                var server = process;
                client = LanguageClient.Create(options =>
                {
                    options
                        .WithInput(server.OutputStream)
                        .WithOutput(server.InputStream)
                        .WithInitializationOptions(InitializationOptions!)
                        .WithCapability(
                            new TextSynchronizationCapability(),
                            new CompletionCapability
                            {
                                CompletionItem = new CompletionItemCapabilityOptions
                                {
                                    DocumentationFormat = new Container<MarkupKind>(MarkupKind.Markdown, MarkupKind.PlainText),
                                },
                            },
                            new HoverCapability { ContentFormat = new Container<MarkupKind>(MarkupKind.Markdown, MarkupKind.PlainText) },
                            new SignatureHelpCapability(),
                            new DefinitionCapability(),
                            new ReferenceCapability(),
                            new DocumentHighlightCapability(),
                            new FoldingRangeCapability { LineFoldingOnly = false },
                            new DocumentRangeFormattingCapability(),
                            new DocumentOnTypeFormattingCapability(),
                            new PublishDiagnosticsCapability())
                        .OnPublishDiagnostics(OnPublishDiagnostics);
                    if (root != null)
                        options.WithRootUri(DocumentUri.FromFileSystemPath(root));
                });

                using (var timeout = new CancellationTokenSource(InitializeTimeout))
                    Task.Run(() => client.Initialize(timeout.Token)).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                // The parsers see no client and keep working without the server until the
                // workspace is reset.
                Trace.WriteLine("Language server could not be started: " + e.Message);
                startFailed = true;
                client?.Dispose();
                if (process != null)
                {
                    process.StopAsync().GetAwaiter().GetResult();
                    process.Dispose();
                }

                return;
            }

            serverProcess = process;
            languageClient = client;
            OnLanguageClientInitialized();
        }

        private void StopLanguageServer()
        {
            lock (sync)
            {
                startFailed = false;
                diagnostics.Clear();
                var client = languageClient;
                var process = serverProcess;
                languageClient = null;
                serverProcess = null;
                if (client != null)
                {
                    Task.Run(() => client.Shutdown()).Wait(TimeSpan.FromSeconds(10));
                    client.Dispose();
                }

                if (process != null)
                {
                    process.StopAsync().GetAwaiter().GetResult();
                    process.Dispose();
                }
            }
        }
    }
}

/*
 * Keeps a language server in step with the editor's text and turns the server's replies into the
 * editor's parser services. Every change to the strings, file name, text or workspace goes through
 * UpdateDocument. The first update after Prepare sends didOpen, later updates send didChange with
 * the full text, and each update builds a new LspDocument. Diagnostics pushed by the server arrive
 * through OnPublishDiagnostics on the client's thread; they are stored and then posted back
 * through the AsyncOperation captured when Strings is first set, and GetSyntaxErrors converts them
 * later. Completion, declaration, reference and folding requests are async client calls, and the
 * synchronous overrides block on them through Task.Run.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Lsp.Detail;
using OmniSharp.Extensions.JsonRpc.Server;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Base parser that obtains language services from an LSP™ server.
    /// </summary>
    public abstract class LspParser : SyntaxParser, ILspDocumentProvider
    {
        /// <summary>
        /// Token source of the latest completion request; CodeCompletion cancels the previous
        /// source before replacing it, so an older request stops at its next cancellation check.
        /// </summary>
        CancellationTokenSource? completionTokenSource;

        /// <summary>
        /// False makes the next UpdateDocumentCore send didOpen, true makes it send didChange;
        /// Prepare resets it to false.
        /// </summary>
        bool opened;

        /// <summary>
        /// Result of the last UpdateDocumentCore; null when there was no file name or no client, in
        /// which case the Document getter tries again.
        /// </summary>
        LspDocument? document;

        /// <summary>
        /// Last diagnostics pushed by the server, replaced as a whole on each publish; null until
        /// the first publish, and GetSyntaxErrors then yields an empty list.
        /// </summary>
        OmniSharp.Extensions.LanguageServer.Protocol.Models.Diagnostic[]? publishedDiagnostics;

        /// <summary>
        /// Captures the synchronization context that is current when Strings is first set, so
        /// diagnostics coming from the client's thread are posted back to it; OnPublishDiagnostics
        /// throws while it is still null.
        /// </summary>
        AsyncOperation? uiThreadOperation;

        /// <summary>
        /// Set once a publish has been passed on to the editor and cleared by UpdateDocument; when
        /// filtering is required, only the first publish after each update raises a notification.
        /// </summary>
        bool publishDiagnosticsProcessed;

        /// <summary>
        /// Created lazily by the WorkspaceScope getter; the scope, not the parser, holds the
        /// workspace.
        /// </summary>
        LspWorkspaceScope? workspaceScope;

        /// <summary>
        /// Initializes a new instance of the <see cref="LspParser"/> class.
        /// </summary>
        protected LspParser()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LspParser"/> class
        /// using the specified IDE "service" container.
        /// </summary>
        protected LspParser(IContainer? container)
            : base(container)
        {
        }

        /// <inheritdoc/>
        public override IStringList? Strings
        {
            get => base.Strings;
            set
            {
                // Captured before the comparison, so assigning the same list still sets up the
                // marshalling that OnPublishDiagnostics needs.
                if (uiThreadOperation == null)
                    uiThreadOperation = AsyncOperationManager.CreateOperation(null);
                // Only a different list triggers ReparseText; assigning the current instance again
                // does nothing more.
                if (base.Strings != value)
                {
                    base.Strings = value;
                    ReparseText();
                }
            }
        }

        /// <summary>
        /// Gets a parser context instance.
        /// </summary>
        [Browsable(false)]
        public LspRepository Repository => (LspRepository)CompletionRepository;

        /// <summary>
        /// Gets a current document instance.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LspDocument? Document
        {
            get
            {
                // While the last update produced null, for example before a file name is set,
                // every read tries again and may send didOpen or didChange to the server as a side
                // effect.
                if (document == null)
                    UpdateDocument();
                return document;
            }
        }

        /// <summary>
        /// Gets a workspace instance.
        /// </summary>
        public LspWorkspace Workspace
        {
            get
            {
                // Parsers that share one scope share one workspace and therefore one language
                // client.
                var workspaceScope = WorkspaceScope;
                var result = workspaceScope.Workspace;
                if (result == null)
                {
                    // Runs once per scope. The initializer is applied before the workspace is
                    // stored, so later reads of the scope get an already initialized workspace.
                    result = CreateWorkspace();
                    if (workspaceScope.WorkspaceInitializer != null)
                        workspaceScope.WorkspaceInitializer(result);
                    workspaceScope.Workspace = result;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets a workspace scope.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LspWorkspaceScope WorkspaceScope
        {
            get
            {
                if (workspaceScope == null)
                    workspaceScope = new LspWorkspaceScope();
                return workspaceScope;
            }

            set
            {
                // Null is rejected; assigning the current scope again returns early without
                // touching the workspace.
                if (value == null)
                    throw new ArgumentNullException();
                if (workspaceScope == value)
                    return;

                // Reads the field rather than the property, so no scope is created just to be
                // replaced; with no previous scope the old workspace is null.
                var oldWorkspace = workspaceScope?.Workspace;

                workspaceScope = value;

                // Reading Workspace may call CreateWorkspace for an empty scope, so the comparison
                // below always sees a real new workspace.
                var newWorkspace = Workspace;

                // Switching between scopes that hold the same workspace raises no change, so the
                // parser stays connected without a disconnect and reconnect.
                if (oldWorkspace != newWorkspace)
                    OnWorkspaceChanged(oldWorkspace, newWorkspace);
            }
        }

        /// <inheritdoc/>
        public override string FileName
        {
            get => base.FileName;
            set
            {
                // The base value is set first so that GetFileName, called inside UpdateDocument,
                // sees the new name; the text is then sent under the new path, and
                // OnDocumentFileNameChanged fires if the path differs.
                base.FileName = value;
                UpdateDocument();
            }
        }

        /// <summary>
        /// Gets a LSP™ client.
        /// </summary>
        OmniSharp.Extensions.LanguageServer.Client.LanguageClient? LanguageClient => Workspace.LanguageClient;

        /// <summary>
        /// Gets a value indicating whether server textdocument/publishDiagnostics
        /// results must be filtered by client.
        /// </summary>
        protected virtual bool OnPublishDiagnosticsFilterRequired => false;

        /// <inheritdoc/>
        public override void Prepare(
            string? fileName,
            IStringList? lines,
            ISyntaxTree? syntaxTree,
            bool useThread,
            PrepareReason reason = default)
        {
            base.Prepare(fileName, lines, syntaxTree, useThread, reason);

            // Resetting here means the next update sends didOpen with the full text instead of
            // didChange.
            opened = false;

            // Only these reasons update the server right away; for other reasons the server is
            // updated on the next edit, file name change or Document read.
            switch (reason)
            {
                case PrepareReason.SetProperty:
                case PrepareReason.SetStrings:
                case PrepareReason.Parse:
                    UpdateDocument();
                    break;
                default:
                    break;
            }
        }

        /// <inheritdoc/>
        public override ICodeCompletionRepository CreateRepository()
        {
            // The repository is given this parser so it can reach the document and the client for
            // completion requests.
            var result = new LspRepository(CaseSensitive, this);
            return result;
        }

        /// <inheritdoc/>
        public override void ResetParseInterval()
        {
            ParseInterval = ParserConsts.DefaultSyntaxInterval;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeParseInterval()
        {
            return ParseInterval != ParserConsts.DefaultSyntaxInterval;
        }

        /// <inheritdoc/>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            // For example, '.' gives Names, '(' and ',' give Methods for parameter info, and '<'
            // gives Tags; other characters listed in CodeCompletionChars count as Names, and the
            // rest fall back to the base rules.
            switch (ch)
            {
                case '.':
                    return CodeCompletionType.Names;

                case '(':
                case ',':
                    return CodeCompletionType.Methods;

                case '<':
                    return CodeCompletionType.Tags;

                default:
                    if (System.Array.IndexOf(CodeCompletionChars, ch) >= 0)
                        return CodeCompletionType.Names;
                    return base.GetCompletionType(ch);
            }
        }

        /// <inheritdoc/>
        public override Common.SymbolLocation? FindDeclaration(System.Drawing.Point position)
        {
            // The async call runs on a pool thread, so its awaits do not resume on the caller's
            // synchronization context while this thread is blocked in Result.
            return Task.Run(async () => await FindDeclarationAsync(position)).Result;
        }

        /// <inheritdoc/>
        public override int FindReferences(
            System.Drawing.Point position,
            Common.IRangeList references,
            bool allDocuments)
        {
            // Found ranges are appended without clearing the list first, so the returned count
            // also includes entries that were already in references.
            Task.Run(async () => await FindReferencesAsync(position, references, allDocuments)).Wait();
            return references.Count;
        }

        /// <summary>
        /// Asynchronously updates code completion list.
        /// </summary>
        public override async void CodeCompletion(
            string text,
            StringItemInfo[] textData,
            System.Drawing.Point position,
            CodeCompletionArgs e)
        {
            // The cancelled request ends in the OperationCanceledException handler of
            // DoCodeCompletionAsync, so it shows no list.
            if (completionTokenSource != null)
                completionTokenSource.Cancel();
            completionTokenSource = new CancellationTokenSource();
            // The token is checked after TryCodeCompletion and again after the repository call.
            await DoCodeCompletionAsync(position, e, completionTokenSource.Token, e.AllowAsync);
        }

        /// <summary>
        /// Applies <see cref="CodeCompletion"/>.
        /// </summary>
        public async Task DoCodeCompletionAsync(
            System.Drawing.Point position,
            CodeCompletionArgs e,
            CancellationToken cancellationToken,
            bool async)
        {
            try
            {
                // This is the args overload from the base class; None ends the request with
                // nothing shown.
                e.CompletionType = GetCompletionType(e);
                if (e.CompletionType == CodeCompletionType.None)
                    return;

                // Kept for a comparison after the repository call: in All mode, a changed start
                // position is one of the conditions that allows a matching member to be
                // preselected.
                var startPos = e.StartPosition;

                if (async)
                {
                    // TryCodeCompletion first resends the text when e.NeedReparse is set, so the
                    // server completes against the current text.
                    TryCodeCompletion(position, e, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    await Repository.CodeCompletionAsync(position, e);
                    cancellationToken.ThrowIfCancellationRequested();
                }
                else
                {
                    TryCodeCompletion(position, e, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    await Repository.CodeCompletionAsync(position, e);
                    cancellationToken.ThrowIfCancellationRequested();
                }

                switch (e.CompletionType)
                {
                    // The snippet provider replaces whatever provider the repository set, and the
                    // list is shown without delay.
                    case CodeCompletionType.NamesPlus:
                        e.Provider = CodeSnippets;
                        e.Interval = 0;
                        break;
                    case CodeCompletionType.Reference:
                        e.Interval = 0;
                        break;
                    case CodeCompletionType.Names:
                    case CodeCompletionType.All:
                        // The provider is configured only if it implements IListMembers; other
                        // providers are left as they are.
                        var list = e.Provider as IListMembers;
                        if (list != null)
                        {
                            list.ShowDescriptions = true;
                            list.ShowResults = false;
                            list.ShowQualifiers = false;
                            if (e.CompletionType == CodeCompletionType.All)
                            {
                                // For example, if the typed name is found in the list, FindMember
                                // gives its index in pos, and that index becomes e.SelIndex when
                                // the list already has a selection or the start position moved.
                                var name = e.CompletionName;
                                if (!string.IsNullOrEmpty(name))
                                {
                                    int pos = 0;
                                    if (list.Count > 0 && FindMember(name!, list, out pos))
                                    {
                                        if (list.SelIndex >= 0 || !e.StartPosition.Equals(startPos))
                                            e.SelIndex = pos;
                                    }
                                }
                            }
                        }

                        // An interval of 0 shows the list at once; the Methods case leaves the
                        // interval as it is, and other types get
                        // SyntaxConsts.DefaultCompletionDelay.
                        e.Interval = 0;
                        break;
                    case CodeCompletionType.Methods:
                        list = e.Provider as IListMembers;
                        if (list != null)
                        {
                            list.ShowParams = true;
                            list.ShowQualifiers = false;
                        }

                        break;
                    default:
                        e.Interval = SyntaxConsts.DefaultCompletionDelay;
                        break;
                }

                // A null provider or an empty one leaves NeedShow false, and then Notify is not
                // called.
                e.NeedShow = e.Provider != null && e.Provider.Count > 0;
                if (e.NeedShow)
                    Notify(e);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <inheritdoc/>
        public override int ParseText(int state, int line, string str, ref StringItemInfo[]? colorData)
        {
            // The line, the string and the colour data are not used; whenever text exists, each
            // call resends the whole document through ReparseSyntax and returns the state
            // unchanged.
            if (Strings != null)
                ReparseSyntax();
            return state;
        }

        /// <inheritdoc/>
        public override bool SupportsTextChanges()
        {
            // Returning true makes the editor call OnTextChanged for each edit, which keeps the
            // server's copy in sync.
            return true;
        }

        /// <inheritdoc/>
        public override void OnTextChanged(ITextUndo operation)
        {
            base.OnTextChanged(operation);

            // Each edit sends the full current text as didChange, or as didOpen if none has been
            // sent since Prepare.
            UpdateDocument();
        }

        /// <inheritdoc/>
        public override int Outline(System.Collections.Generic.IList<Common.IRange> ranges)
        {
            // Ranges are appended to the list; if the server has no folding support or the request
            // fails, nothing is added and the count covers only the existing entries.
            Task.Run(async () => await OutlineAsync(ranges)).Wait();
            return ranges.Count;
        }

        internal void OnPublishDiagnostics(
            OmniSharp.Extensions.LanguageServer.Protocol.Models.Container<OmniSharp.Extensions.LanguageServer.Protocol.Models.Diagnostic> diagnostics)
        {
            // Stored before the null check, so the diagnostics are kept for GetSyntaxErrors even
            // when the exception below is thrown.
            publishedDiagnostics = diagnostics.ToArray();

            // The operation exists only after Strings has been set at least once.
            if (uiThreadOperation == null)
                throw new InvalidOperationException();

            // Post queues the callback on the captured context asynchronously and does not wait
            // for it to run.
            uiThreadOperation.Post(
                _ =>
                {
                    // Without filtering, every publish notifies the editor; with filtering, only
                    // the first publish after UpdateDocument does.
                    if (!OnPublishDiagnosticsFilterRequired || !publishDiagnosticsProcessed)
                    {
                        publishDiagnosticsProcessed = true;
                        Notify(new SyntaxParserEventArgs(true));
                    }
                },
                null);
        }

        internal string? GetFileName()
        {
            var result = FileName;
            // An empty name is mapped to null, so UpdateDocumentCore sends nothing to the server
            // for an unnamed document.
            if (result == string.Empty)
                return null;
            return result;
        }

        /// <inheritdoc/>
        protected override void AfterLoad()
        {
            base.AfterLoad();
            // Sends the loaded text to the server once loading has finished.
            UpdateDocument();
        }

        /// <summary>
        /// Creates a LSP™ workspace instance.
        /// </summary>
        protected abstract LspWorkspace CreateWorkspace();

        /// <summary>
        /// Called when <see cref="Workspace"/> has changed.
        /// </summary>
        /// <param name="oldValue">The old value of <see cref="Workspace"/>.</param>
        /// <param name="newValue">The new value of <see cref="Workspace"/>.</param>
        protected virtual void OnWorkspaceChanged(LspWorkspace? oldValue, LspWorkspace? newValue)
        {
            // The parser is detached from the old workspace before it is attached to the new one,
            // and UpdateDocument then sends the text through the new workspace's client.
            if (oldValue != null)
                oldValue.DisconnectParser(this);
            if (newValue != null)
                newValue.ConnectParser(this);
            UpdateDocument();
        }

        /// <summary>
        /// Updates <see cref="Document"/>.
        /// </summary>
        protected void UpdateDocument()
        {
            // Cleared before the update is sent, so that the next publish for the new text is
            // shown even when filtering is required.
            publishDiagnosticsProcessed = false;
            var oldDocument = document;
            document = UpdateDocumentCore();
            // A null document and a document with a null name compare equal, so for example the
            // first successful update, from no document to one named a.cs, fires
            // OnDocumentFileNameChanged.
            if (oldDocument?.FileName != document?.FileName)
                OnDocumentFileNameChanged();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only an explicit dispose detaches the parser from the workspace.
                Workspace.DisconnectParser(this);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called when document's path changed.
        /// </summary>
        protected virtual void OnDocumentFileNameChanged()
        {
            // Asks the workspace to hand the diagnostics it holds for the new path to this parser.
            Workspace.PublishDiagnosticsToParser(this);
        }

        /// <summary>
        /// Send <c>textDocument/didChange</c> notification with new document text.
        /// </summary>
        /// <remarks>
        /// This calls <see cref="UpdateDocument"/> to send new document text,
        /// thus making all results relevant.
        /// </remarks>
        protected void ReparseSyntax()
        {
            // Runs the update on a pool thread and waits for it, so the server has been sent the
            // new text before this method returns.
            Task.Run(
                () =>
                {
                    UpdateDocument();
                }).Wait();
        }

        /// <inheritdoc/>
        protected override void GetSyntaxErrors(
            System.Collections.Generic.IList<ISyntaxError> errors,
            ISyntaxNode? node)
        {
            // Cleared first, so when nothing has been published the result is an empty list; the
            // node argument is not used.
            errors.Clear();
            if (publishedDiagnostics == null)
                return;
            foreach (var x in publishedDiagnostics)
            {
                errors.Add(DiagnosticToSyntaxError(x));
            }
        }

        /// <summary>
        /// Converts LSP™ <see cref="OmniSharp.Extensions.LanguageServer.Protocol.Models.Diagnostic"/>
        /// to <see cref="SyntaxError"/>.
        /// </summary>
        protected virtual ISyntaxError DiagnosticToSyntaxError(
            OmniSharp.Extensions.LanguageServer.Protocol.Models.Diagnostic value)
        {
            // The diagnostic code becomes both Name and ErrorCode, and a missing severity is
            // treated as Information; LspRangeToRange converts the range.
            return new SyntaxError()
            {
                Range = value.Range.LspRangeToRange(),
                Description = value.Message,
                Name = value.Code.HasValue ? value.Code.Value.LspDiagnosticCodeToString() : null,
                ErrorCode = value.Code.HasValue ? value.Code.Value.LspDiagnosticCodeToString() : null,
                ErrorType = (value.Severity ?? OmniSharp.Extensions.LanguageServer.Protocol.Models.DiagnosticSeverity.Information)
                    .LspSeverityToErrorType(),
            };
        }

        /// <summary>
        /// Returns the entire text of a document as a string.
        /// </summary>
        protected virtual string GetDocumentText()
        {
            // With no strings, an empty text is sent to the server.
            if (Strings != null)
            {
                return Strings.Text;
            }

            return string.Empty;
        }

        /// <summary>
        /// Converts LSP™ <see cref="OmniSharp.Extensions.LanguageServer.Protocol.Models.FoldingRange"/>
        /// to <see cref="IOutlineRange"/>.
        /// </summary>
        protected virtual IOutlineRange LspFoldingRangeToOutlineRange(
            OmniSharp.Extensions.LanguageServer.Protocol.Models.FoldingRange value)
            => value.LspFoldingRangeToOutlineRange();

        /// <summary>
        /// Gets document text containing the LSP™ <see cref="OmniSharp.Extensions.LanguageServer.Protocol.Models.Location"/>.
        /// </summary>
        /// <remarks>
        /// This might be a different document than opened in the current parser. Returns <see cref="string.Empty"/>
        /// if document text cannot be obtained.
        /// </remarks>
        protected virtual string GetLocationSourceText(OmniSharp.Extensions.LanguageServer.Protocol.Models.Location value)
        {
            // The location is looked up among the workspace's documents by its file system path; a
            // location in a document the workspace doesn't know gives an empty string.
            var document = Workspace.TryGetDocumentByFileName(value.Uri.GetFileSystemPath());
            if (document == null)
                return string.Empty;

            var documentStrings = document.Strings;

            var lineIndex = value.Range.Start.Line;
            if (lineIndex < 0 || lineIndex >= documentStrings.Count)
                return string.Empty;

            return documentStrings[lineIndex];
        }

        /// <summary>
        /// Asynchronously retrieves declaration for symbols at a specified position in a document.
        /// </summary>
        private async Task<Common.SymbolLocation?> FindDeclarationAsync(System.Drawing.Point position)
        {
            // Reading Document may itself send the text to the server first.
            if (LanguageClient == null || Document == null)
                return null;

            OmniSharp.Extensions.LanguageServer.Protocol.Models.LocationOrLocationLinks? definitionResults = null;

            try
            {
                // The LSP position is (line, character), so Point.Y is passed as the line and X as
                // the column.
                definitionResults = await LanguageClient.TextDocument.RequestDefinition(
                    new OmniSharp.Extensions.LanguageServer.Protocol.Models.DefinitionParams()
                    {
                        TextDocument = Document.FileName,
                        Position = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Position(position.Y, position.X),
                    },
                    CancellationToken.None);
            }
            catch (RequestException)
            {
            }

            // A failed request leaves the result null, which returns null in the same way as an
            // empty reply.
            if (definitionResults is null || !definitionResults.Any())
                return null;

            // When the server returns several locations or links, only the first is used.
            return definitionResults.First().LspLocationToSymbolLocation();
        }

        /// <summary>
        /// Asynchronously server out-lining information for a specified document.
        /// </summary>
        async System.Threading.Tasks.Task OutlineAsync(
            System.Collections.Generic.IList<Common.IRange> ranges)
        {
            if (LanguageClient == null || Document == null)
                return;

            // No request is made unless the server advertised folding support.
            if (LanguageClient.ServerSettings.Capabilities.FoldingRangeProvider == null)
                return;

            OmniSharp.Extensions.LanguageServer.Protocol.Models.Container<OmniSharp.Extensions.LanguageServer.Protocol.Models.FoldingRange>? foldingRanges = null;

            try
            {
                foldingRanges = await LanguageClient.TextDocument.RequestFoldingRange(
                new OmniSharp.Extensions.LanguageServer.Protocol.Models.FoldingRangeRequestParam()
                {
                    TextDocument = Document.FileName,
                },
                CancellationToken.None);
            }
            catch (RequestException)
            {
                // On a failed request nothing is added.
                return;
            }

            if (foldingRanges == null)
                return;

            // Each range goes through the virtual hook, so subclasses can change how folding
            // ranges map to outline ranges.
            foreach (var range in foldingRanges.Select(x => LspFoldingRangeToOutlineRange(x)))
            {
                ranges.Add(range);
            }
        }

        /// <summary>
        /// Asynchronously retrieve references for symbols at a specified position in a document.
        /// </summary>
        Task FindReferencesAsync(
            System.Drawing.Point position,
            Common.IRangeList references,
            bool allDocuments)
        {
            // Across all documents, references are requested with the declaration included;
            // otherwise documentHighlight is used, which covers only the current document.
            if (allDocuments)
            {
                return FindReferencesInAllDocumentsAsync(position, references);
            }
            else
            {
                return FindReferencesInCurrentDocumentAsync(position, references);
            }
        }

        /// <summary>
        /// Asynchronously sends <c>textDocument/documentHighlight</c> request.
        /// </summary>
        /// <param name="position">Position inside text document.</param>
        /// <param name="references">Output list of references.</param>
        /// <returns>Returns a <see cref="Task"/>.</returns>
        async Task FindReferencesInCurrentDocumentAsync(
            System.Drawing.Point position,
            Common.IRangeList references)
        {
            if (LanguageClient == null || Document == null)
                return;

            // The request is made only when the capability's Bool form is true; any other value
            // skips it.
            if (LanguageClient.ServerSettings?.Capabilities?.DocumentHighlightProvider?.Bool != true)
                return;

            OmniSharp.Extensions.LanguageServer.Protocol.Models.DocumentHighlightContainer? highlightsResult = null;

            try
            {
                highlightsResult = await LanguageClient.TextDocument.RequestDocumentHighlight(
                    new OmniSharp.Extensions.LanguageServer.Protocol.Models.DocumentHighlightParams()
                    {
                        TextDocument = Document.FileName,
                        Position = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Position(position.Y, position.X),
                    },
                    CancellationToken.None);
            }
            catch (RequestException)
            {
            }

            if (highlightsResult == null)
                return;

            // Only the ranges are kept; the highlight kinds are dropped.
            foreach (var range in highlightsResult.Select(x => x.Range.LspRangeToRange()))
            {
                references.Add(range);
            }
        }

        /// <summary>
        /// Asynchronously sends <c>textDocument/references</c> request.
        /// </summary>
        /// <param name="position">Position inside text document.</param>
        /// <param name="references">Output list of references.</param>
        /// <returns>Returns a <see cref="Task"/>.</returns>
        async Task FindReferencesInAllDocumentsAsync(
            System.Drawing.Point position,
            Common.IRangeList references)
        {
            if (LanguageClient == null || Document == null)
                return;

            if (LanguageClient.ServerSettings?.Capabilities?.ReferencesProvider?.Bool != true)
                return;

            OmniSharp.Extensions.LanguageServer.Protocol.Models.LocationContainer? referencesResults = null;

            try
            {
                // IncludeDeclaration makes the declaration site appear among the results.
                referencesResults = await LanguageClient.TextDocument.RequestReferences(
                    new OmniSharp.Extensions.LanguageServer.Protocol.Models.ReferenceParams()
                    {
                        TextDocument = Document.FileName,
                        Position = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Position(position.Y, position.X),
                        Context = new OmniSharp.Extensions.LanguageServer.Protocol.Models.ReferenceContext()
                        {
                            IncludeDeclaration = true,
                        },
                    },
                    CancellationToken.None);
            }
            catch (RequestException)
            {
            }

            if (referencesResults == null)
                return;

            // Each location is converted together with the text of its start line; that text is
            // empty when the document is unknown or the line is out of range.
            foreach (var range in referencesResults.Select(x => x.LspLocationToFileRange(this.GetLocationSourceText(x))))
            {
                references.Add(range);
            }
        }

        void TryCodeCompletion(System.Drawing.Point position, CodeCompletionArgs e, CancellationToken cancellationToken)
        {
            // Only a request flagged NeedReparse resends the text; position and token are not used
            // here.
            if (e.NeedReparse)
                UpdateDocument();
        }

        LspDocument? UpdateDocumentCore()
        {
            // With no file name or no client, no message is sent and the document becomes null.
            var fileName = GetFileName();
            if (fileName == null)
                return null;
            var client = LanguageClient;
            if (client == null)
                return null;
            // The first update after Prepare opens the document with the workspace's LanguageID
            // and the full text; later updates report changes.
            if (!opened)
            {
                opened = true;
                client.TextDocument.DidOpenTextDocument(new OmniSharp.Extensions.LanguageServer.Protocol.Models.DidOpenTextDocumentParams()
                {
                    TextDocument = new OmniSharp.Extensions.LanguageServer.Protocol.Models.TextDocumentItem()
                    {
                        Uri = OmniSharp.Extensions.LanguageServer.Protocol.DocumentUri.FromFileSystemPath(fileName),
                        LanguageId = Workspace.LanguageID,
                        Text = GetDocumentText(),
                        Version = 0,
                    },
                });
            }
            else
            {
                client.TextDocument.DidChangeTextDocument(new OmniSharp.Extensions.LanguageServer.Protocol.Models.DidChangeTextDocumentParams()
                {
                    TextDocument = new OmniSharp.Extensions.LanguageServer.Protocol.Models.OptionalVersionedTextDocumentIdentifier()
                    {
                        Uri = OmniSharp.Extensions.LanguageServer.Protocol.DocumentUri.FromFileSystemPath(fileName),
                        Version = 0,
                    },

                    // Replace the whole document rather than trying to diff manually.
                    ContentChanges = new[]
                    {
                        new OmniSharp.Extensions.LanguageServer.Protocol.Models.TextDocumentContentChangeEvent()
                        {
                            // A content change without a range means the server replaces its whole
                            // copy with this text.
                            Text = GetDocumentText(),
                        },
                    },
                });
            }

            // A new document object is built on every update and wraps the current Strings.
            return new LspDocument(fileName, client, Strings);
        }
    }
}

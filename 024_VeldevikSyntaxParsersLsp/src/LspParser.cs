using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Lsp.Detail;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

using LspDocumentUri = OmniSharp.Extensions.LanguageServer.Protocol.DocumentUri;
using DidOpenTextDocumentExtensions = OmniSharp.Extensions.LanguageServer.Protocol.Document.DidOpenTextDocumentExtensions;
using DidChangeTextDocumentExtensions = OmniSharp.Extensions.LanguageServer.Protocol.Document.DidChangeTextDocumentExtensions;
using FoldingRangeExtensions = OmniSharp.Extensions.LanguageServer.Protocol.Document.FoldingRangeExtensions;
using DocumentRangeFormattingExtensions = OmniSharp.Extensions.LanguageServer.Protocol.Document.DocumentRangeFormattingExtensions;
using DocumentOnTypeFormattingExtensions =
    OmniSharp.Extensions.LanguageServer.Protocol.Document.DocumentOnTypeFormattingExtensions;
using DefinitionExtensions = OmniSharp.Extensions.LanguageServer.Protocol.Document.DefinitionExtensions;
using ReferencesExtensions = OmniSharp.Extensions.LanguageServer.Protocol.Document.ReferencesExtensions;
using DocumentHighlightExtensions = OmniSharp.Extensions.LanguageServer.Protocol.Document.DocumentHighlightExtensions;
using LspRange = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Represents syntax parser that uses Language Server Protocol (LSP).
    /// </summary>
    public abstract class LspParser : SyntaxParser, ILspDocumentProvider
    {
        private CancellationTokenSource? completionTokenSource;
        private CancellationTokenSource? referenceTokenSource;
        private CancellationTokenSource? declarationTokenSource;
        private CancellationTokenSource? outlineTokenSource;
        private bool opened;
        private LspDocument? document;
        private Diagnostic[]? publishedDiagnostics;
        private AsyncOperation? uiThreadOperation;
        private bool publishDiagnosticsProcessed;
        private LspWorkspaceScope? workspaceScope;

        private TextMateTokenizer? tokenizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="LspParser"/> class.
        /// </summary>
        protected LspParser()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LspParser"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        protected LspParser(IContainer? container)
            : base(container)
        {
        }

        /// <inheritdoc/>
        public override ILexScheme? Scheme
        {
            get => tokenizer?.Scheme;

            set
            {
                // The scheme lives only in the tokenizer. Without one, the setter does nothing and
                // the getter returns null.
                if (tokenizer != null)
                    tokenizer.Scheme = value;
            }
        }

        /// <summary>
        /// Gets or sets the color theme name of the parser.
        /// </summary>
        public string ThemeName
        {
            get
            {
                if (tokenizer is null)
                    return string.Empty;
                return tokenizer.ThemeName.ToString();
            }

            set
            {
                if (tokenizer is null)
                    return;
                // Names that don't match a ThemeName member are ignored. The change handler runs
                // only when the theme actually changes.
                if (Enum.TryParse(value, out TextMateSharp.Grammars.ThemeName r)
                    && tokenizer.ThemeName != r)
                {
                    tokenizer.ThemeName = r;
                    OnThemeNameChanged();
                }
            }
        }

        /// <inheritdoc/>
        public override IStringList? Strings
        {
            get => base.Strings;
            set
            {
                // The operation is captured on the first Strings assignment. That assignment
                // should run on the UI thread so that diagnostics posted later return to it.
                if (uiThreadOperation == null)
                    uiThreadOperation = AsyncOperationManager.CreateOperation(null);

                // Reassigning the same list instance does nothing, which avoids a reparse and a
                // change notification to the server.
                if (!ReferenceEquals(base.Strings, value))
                {
                    base.Strings = value;

                    if (tokenizer != null)
                        tokenizer.Strings = value;

                    // ReparseText is expected to end in UpdateDocument, which sends the full new
                    // text to the server.
                    ReparseText();
                }
            }
        }

        /// <summary>
        /// Gets LSP code completion repository.
        /// </summary>
        [Browsable(false)]
        public LspRepository? Repository => (LspRepository?)CompletionRepository;

        /// <summary>
        /// Gets LSP document for this parser,
        /// <see langword="null"/> if there is no document.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LspDocument? Document
        {
            // Reading Document can send open and change notifications to the server when no
            // document exists yet.
            get
            {
                if (document is null)
                    UpdateDocument();
                return document;
            }
        }

        /// <summary>
        /// Gets LSP workspace.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LspWorkspace Workspace
        {
            get
            {
                // The workspace is created lazily and stored in the scope, so parsers that share a
                // scope share one workspace and one language client. The initializer runs before
                // the workspace is stored and connected.
                var scope = WorkspaceScope;
                var lspWorkspace = scope.Workspace;
                if (lspWorkspace == null)
                {
                    lspWorkspace = CreateWorkspace();
                    if (scope.WorkspaceInitializer != null)
                        scope.WorkspaceInitializer(lspWorkspace);
                    scope.Workspace = lspWorkspace;
                    // Only the parser that creates the workspace connects here. Other parsers
                    // sharing the scope are connected through OnWorkspaceChanged.
                    lspWorkspace.ConnectParser(this);
                }

                return lspWorkspace;
            }
        }

        /// <summary>
        /// Gets or sets the workspace scope.
        /// In current version changing <see cref="WorkspaceScope"/> will not update LSP server.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LspWorkspaceScope WorkspaceScope
        {
            get
            {
                if (workspaceScope == null)
                    workspaceScope = new();
                return workspaceScope;
            }

            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                if (workspaceScope == value)
                    return;

                // The previous workspace is read before the scope is replaced. The Workspace
                // getter below may create and connect a new workspace for the new scope.
                var prev = workspaceScope?.Workspace;

                workspaceScope = value;

                var current = Workspace;

                // If both scopes share one workspace instance, no disconnect or reconnect happens
                // and the document is not rebuilt.
                if (!ReferenceEquals(prev, current))
                    OnWorkspaceChanged(prev, current);
            }
        }

        /// <inheritdoc/>
        public override string? FileName
        {
            get => base.FileName;
            set
            {
                if (base.FileName != value)
                {
                    base.FileName = value;
                    UpdateDocument();
                }
            }
        }

        /// <inheritdoc/>
        public override char[] SmartFormatChars
        {
            get => base.SmartFormatChars;
            set
            {
                base.SmartFormatChars = value;
                if (tokenizer != null)
                    tokenizer.SmartFormatChars = value;
            }
        }

        /// <summary>
        /// Gets textmate tokenizer used in this parser.
        /// </summary>
        protected TextMateTokenizer? Tokenizer => tokenizer;

        /// <summary>
        /// Gets or sets the language extension loaded by the textmate tokenizer.
        /// </summary>
        /// <value> The name of the extension.</value>
        protected virtual string LanguageExtension
        {
            get
            {
                if (tokenizer is null)
                    return string.Empty;
                return tokenizer.LanguageExtension;
            }

            set
            {
                // Before the tokenizer is created, assignments are dropped and the getter returns
                // an empty string.
                if (tokenizer is not null && tokenizer.LanguageExtension != value)
                {
                    tokenizer.LanguageExtension = value;
                    // InitTokenizer runs again only when the extension really changes, so a
                    // subclass can reload its grammar there.
                    InitTokenizer();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether diagnostics published by
        /// <see cref="OnPublishDiagnostics(Container{Diagnostic})"/>
        /// must belong to the open document.
        /// This value is used in notification procession call. If value is <see langword="true"/>
        /// then notification will be passed further only if the diagnostics belongs to the open document.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if diagnostics to be checked to belong to the open document;
        /// otherwise, <see langword="false"/>.
        /// </value>
        protected virtual bool OnPublishDiagnosticsFilterRequired => false;

        /// <summary>
        /// Gets a value indicating whether to use only textmate tokenizer
        /// in <see cref="SmartFormat(ref Point,bool,int,ITextUndoList,string)"/>.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if use only textmate tokenizer;
        /// <see langword="false"/> if use LSP server to perform smart format.
        /// </value>
        protected virtual bool UseTokenizerForSmartFormat => true;

        /// <summary>
        /// Gets the LSP language client object.
        /// </summary>
        /// <value>The language client object.</value>
        private LanguageClient? LanguageClient => Workspace.LanguageClient;

        /// <summary>
        /// Creates LSP workspace for this LSP parser.
        /// </summary>
        /// <returns>LSP workspace.</returns>
        protected abstract LspWorkspace CreateWorkspace();

        /// <summary>
        /// Loads theme from given path.
        /// </summary>
        /// <param name="path">Path to theme file.</param>
        public bool LoadThemeFromPath(string path)
        {
            // Returns false when there is no tokenizer yet, as well as when loading fails.
            return tokenizer?.LoadThemeFromPath(path) == true;
        }

        /// <summary>
        /// Loads theme from given stream.
        /// </summary>
        /// <param name="stream">Stream containing theme data.</param>
        public bool LoadThemeFromStream(Stream stream)
        {
            return tokenizer?.LoadThemeFromStream(stream) == true;
        }

        /// <inheritdoc/>
        public override int ParseText(int state, int line, string str, ref StringItemInfo[]? colorData)
        {
            // Without a tokenizer the line state is returned unchanged and colorData is left as it
            // was.
            return tokenizer == null ? state : tokenizer.ParseText(state, line, str, ref colorData);
        }

        /// <inheritdoc/>
        public override void ReparseText()
        {
            base.ReparseText();
            UpdateDocument();
        }

        /// <inheritdoc/>
        public override void ResetOptions()
        {
            Options = SyntaxOptions.SimpleTextParser;
        }

        /// <inheritdoc/>
        public override void Prepare(string? fileName, IStringList? lines, ISyntaxTree? syntaxTree, bool useThread, PrepareReason reason = PrepareReason.None)
        {
            base.Prepare(fileName, lines, syntaxTree, useThread, reason);

            switch (reason)
            {
                // A new file name, a subparser switch or a new source means the server has to see
                // an open for a new document, so the opened flag is cleared before the document is
                // rebuilt.
                case PrepareReason.FileName:
                case PrepareReason.Subparser:
                case PrepareReason.Source:
                    opened = false;
                    UpdateDocument();
                    break;
            }
        }

        /// <inheritdoc/>
        public override int GetSmartIndent(int index, bool autoIndent)
        {
            if (tokenizer == null)
                return 0;
            // Indent is computed from tokenizer state, so it is brought up to date first after
            // UpdateDocument has marked it dirty.
            tokenizer.ReparseIfNeeded();
            return tokenizer.GetSmartIndent(index, autoIndent);
        }

        /// <inheritdoc/>
        public override string? GetSmartIndentString(int index, bool autoIndent, bool useSpaces, int spacesInTab)
        {
            if (tokenizer == null)
                return null;
            tokenizer.ReparseIfNeeded();
            return tokenizer.GetSmartIndentString(index, autoIndent, useSpaces, spacesInTab);
        }

        /// <inheritdoc/>
        public override bool SmartFormat(ref Point pos, bool useSpaces, int spacesInTab, ITextUndoList? operations, string key = "")
        {
            // Only the first character of the key is checked against SmartFormatChars. Keys that
            // don't trigger formatting return true with no change.
            if (!string.IsNullOrEmpty(key) && SmartFormatChars.Contains(key[0]))
            {
                if (UseTokenizerForSmartFormat)
                {
                    if (tokenizer == null)
                        return false;

                    tokenizer.ReparseIfNeeded();
                    return tokenizer.SmartFormat(ref pos, useSpaces, spacesInTab, operations, key);
                }

                // The server path is fire-and-forget: pos is not changed here and true is returned
                // at once. Edits arrive later as a TextChangesEventArgs notification.
                SmartFormatAsync(pos, key, useSpaces, spacesInTab);
            }

            return true;
        }

        /// <inheritdoc/>
        public override bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList? operations)
        {
            // The range is always sent to the server whatever the tokenizer settings are, and the
            // undo list passed in is not used.
            SmartFormatAsync(start, end, useSpaces, spacesInTab);
            return true;
        }

        /// <inheritdoc/>
        public override void StopParsing(bool discard = false)
        {
            base.StopParsing(discard);

            if (referenceTokenSource is not null)
            {
                referenceTokenSource.Cancel();
                referenceTokenSource = null;
            }

            if (declarationTokenSource is not null)
            {
                declarationTokenSource.Cancel();
                declarationTokenSource = null;
            }

            if (outlineTokenSource is not null)
            {
                outlineTokenSource.Cancel();
                outlineTokenSource = null;
            }

            if (completionTokenSource is not null)
            {
                completionTokenSource.Cancel();
                completionTokenSource = null;
            }
        }

        /// <inheritdoc/>
        public override ICodeCompletionRepository CreateRepository()
        {
            return new LspRepository(CaseSensitive, this);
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
            switch (ch)
            {
                case '.':
                    return CodeCompletionType.ListMembers;
                case '(':
                case ',':
                    return CodeCompletionType.ParameterInfo;
                case '<':
                    return CodeCompletionType.Tag;
                default:
                    if (Array.IndexOf(CodeCompletionChars, ch) >= 0)
                        return CodeCompletionType.ListMembers;
                    return base.GetCompletionType(ch);
            }
        }

        /// <inheritdoc/>
        public override async Task<SymbolLocation?> FindDeclarationAsync(Point position, bool includeNonSource = false, CancellationToken cancellationToken = default)
        {
            // Cancels the previous declaration lookup so that only the latest request can produce
            // a result.
            if (declarationTokenSource is not null)
                declarationTokenSource.Cancel();

            // A caller-supplied token is used as is and is not stored. Only a default token is
            // replaced by an internal source, which the next call or StopParsing cancels.
            if (cancellationToken == CancellationToken.None)
            {
                declarationTokenSource = new CancellationTokenSource();
                cancellationToken = declarationTokenSource.Token;
            }

            if (LanguageClient is null || Document is null)
                return null;

            LocationOrLocationLinks? result = null;

            try
            {
                // LSP positions are zero-based line and character, so Y goes into the line and X
                // into the character.
                result = await DefinitionExtensions.RequestDefinition(
                      LanguageClient.TextDocument,
                      new DefinitionParams()
                      {
                          TextDocument = Document.FileName,
                          Position = new Position(position.Y, position.X),
                      },
                      cancellationToken);
            }
            catch (OmniSharp.Extensions.JsonRpc.Server.RequestException)
            {
            }
            catch (OperationCanceledException)
            {
            }

            // Server errors and cancellations both end here as a null result. When the server
            // returns several locations, only the first one is used.
            if (result == null || !result.Any())
                return null;

            return result.First().LspLocationToSymbolLocation();
        }

        /// <inheritdoc/>
        public override async Task<int> FindReferencesAsync(Point position, IRangeList references, bool allDocuments, CancellationToken cancellationToken = default)
        {
            // Same cancellation scheme as declaration lookup: the earlier search is cancelled, and
            // an internal token is used only when none is supplied.
            if (referenceTokenSource is not null)
                referenceTokenSource.Cancel();

            if (cancellationToken == CancellationToken.None)
            {
                referenceTokenSource = new CancellationTokenSource();
                cancellationToken = referenceTokenSource.Token;
            }

            await FindReferencesCoreAsync(position, references, allDocuments, cancellationToken);
            // The result is the total count of the list. Entries that were already in it are
            // included, because the core search only appends.
            return references.Count;
        }

        /// <inheritdoc/>
        public override async void CodeCompletion(string text, StringItemInfo[]? textData, Point position, CodeCompletionArgs e)
        {
            // Every new completion request cancels the one still running, so an earlier completion
            // that finishes late cannot show a stale list.
            if (completionTokenSource is not null)
                completionTokenSource.Cancel();
            completionTokenSource = new CancellationTokenSource();

            await DoCodeCompletionAsync(position, e, completionTokenSource.Token, e.AllowAsync);
        }

        /// <inheritdoc/>
        public async Task DoCodeCompletionAsync(Point position, CodeCompletionArgs e, CancellationToken cancellationToken, bool async)
        {
            try
            {
                e.CompletionType = GetCompletionType(e);
                if (e.CompletionType == CodeCompletionType.None)
                    return;

                var startPos = e.StartPosition;

                if (e.NeedReparse)
                    UpdateDocument();

                try
                {
                    // If the repository request is cancelled, the provider is still post-processed
                    // and may still be shown with whatever it already holds.
                    await Repository!.CodeCompletionAsync(position, e, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                }

                switch (e.CompletionType)
                {
                    case CodeCompletionType.KeywordTab:
                        e.Provider = CodeSnippets;
                        e.Interval = 0;
                        break;
                    case CodeCompletionType.KeywordText:
                        e.Interval = 0;
                        break;
                    case CodeCompletionType.Qualifiers:
                    case CodeCompletionType.ListMembers:
                        if (e.Provider is IListMembers lm)
                        {
                            lm.ShowDescriptions = true;
                            lm.ShowResults = false;
                            lm.ShowQualifiers = false;

                            // Preselects the entry that matches the name typed so far. This
                            // happens only if the list already had a selection or the completion
                            // start position moved during the request.
                            if (e.CompletionType == CodeCompletionType.Qualifiers
                                && !string.IsNullOrEmpty(e.CompletionName))
                            {
                                int memberIndex = 0;
                                if (lm.Count > 0 && FindMember(e.CompletionName, lm, out memberIndex))
                                {
                                    if (lm.SelIndex >= 0 || !e.StartPosition.Equals(startPos))
                                        e.SelIndex = memberIndex;
                                }
                            }
                        }

                        e.Interval = 0;
                        break;
                    case CodeCompletionType.ParameterInfo:
                        if (e.Provider is IListMembers slp)
                        {
                            slp.ShowParams = true;
                            slp.ShowQualifiers = false;
                        }

                        break;
                    default:
                        e.Interval = SyntaxConsts.DefaultCompletionDelay;
                        break;
                }

                // The popup is shown only when a provider exists and holds at least one item. An
                // empty result raises no notification.
                e.NeedShow = e.Provider is not null && e.Provider.Count > 0;
                if (e.NeedShow)
                    Notify(e);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <inheritdoc/>
        public override bool SupportsAsyncParsing()
        {
            return true;
        }

        /// <inheritdoc/>
        public override bool SupportsAdvancedFormatting()
        {
            return false;
        }

        /// <inheritdoc/>
        public override async void Outline()
        {
            // Without server folding support this falls back to the base outlining. Otherwise the
            // previous request is cancelled and a new one is started.
            if (!SupportsOutlining())
            {
                base.Outline();
                return;
            }

            if (outlineTokenSource is not null)
                outlineTokenSource.Cancel();

            outlineTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = outlineTokenSource.Token;

            IList<IRange> ranges = new List<IRange>();
            await OutlineAsync(ranges, cancellationToken);
            // The notification is raised even when the request was cancelled or failed. In that
            // case ranges is empty.
            Notify(new OutliningEventArgs(ranges));
        }

        /// <summary>
        /// Determines whether the <see cref="ThemeName"/> should be serialized.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the <see cref="ThemeName"/> should be serialized; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool ShouldSerializeThemeName()
        {
            // LightPlus is the default theme, so it is not serialized. With no tokenizer the name
            // is empty and is serialized.
            return ThemeName != TextMateSharp.Grammars.ThemeName.LightPlus.ToString();
        }

        internal string? GetFileName()
        {
            string? lspPath = FileName;
            // An empty file name is treated as no file, so no document is opened with the server.
            if (lspPath is "")
                lspPath = null;
            return lspPath;
        }

        /// <summary>
        /// Implements diagnostics interface.
        /// </summary>
        protected internal virtual void OnPublishDiagnostics(Container<Diagnostic> diagnostics)
        {
            // The array is replaced wholesale before the notification is posted, so
            // GetSyntaxErrors always reads the latest full set. It never merges with earlier
            // publishes.
            publishedDiagnostics = diagnostics.ToArray();

            if (uiThreadOperation is null)
                throw new InvalidOperationException();

            // Server notifications arrive off the UI thread. The editor is notified through the
            // operation captured by the first Strings assignment, so this throws if diagnostics
            // come in before Strings has ever been set.
            uiThreadOperation.Post(
                (_) =>
                {
                    // With filtering enabled, only the first publish after UpdateDocument raises
                    // the notification. UpdateDocument clears the flag, which lets the next
                    // publish through. Without filtering, every publish notifies.
                    if (!OnPublishDiagnosticsFilterRequired || !publishDiagnosticsProcessed)
                    {
                        publishDiagnosticsProcessed = true;
                        Notify(new SyntaxParserEventArgs(true, false, -1, -1));
                    }
                },
                null);
        }

        /// <summary>
        /// Event handler called whan textmate color theme is changed.
        /// </summary>
        protected virtual void OnThemeNameChanged()
        {
            // The notification covers line 0 through Int32.MaxValue, so every line is recolored
            // with the new theme.
            Notify(new SyntaxParserEventArgs(/*isAsync*/ true, /*isFull*/ true, 0, Int32.MaxValue));
        }

        /// <inheritdoc/>
        protected override void AfterLoad()
        {
            base.AfterLoad();
            UpdateDocument();
        }

        /// <summary>
        /// Event handler that is called when <see cref="Workspace"/> property has been changed.
        /// If <paramref name="oldValue"/> is not <see langword="null"/> then <see cref="LspWorkspace.DisconnectParser(LspParser)"/>
        /// method will be called.
        /// If <paramref name="newValue"/> is not <see langword="null"/> then <see cref="LspWorkspace.ConnectParser(LspParser)"/>
        /// method will be called.
        /// After that <see cref="UpdateDocument"/> is called.
        /// </summary>
        /// <param name="oldValue">Workspace value before change.</param>
        /// <param name="newValue">Workspace value after change.</param>
        protected virtual void OnWorkspaceChanged(LspWorkspace? oldValue, LspWorkspace? newValue)
        {
            oldValue?.DisconnectParser(this);
            newValue?.ConnectParser(this);

            UpdateDocument();
        }

        /// <summary>
        /// Updates <see cref="Document"/> property, sends appropriate messages to LSP server.
        /// </summary>
        protected virtual void UpdateDocument()
        {
            // Clearing the flag lets the next filtered diagnostics publish notify the editor for
            // the rebuilt document.
            publishDiagnosticsProcessed = false;

            LspDocument? prev = document;
            document = UpdateDocumentCore();

            // Marks the tokenizer so that the next indent or format call reparses before it reads
            // its state.
            if (tokenizer != null)
                tokenizer.IsDirty = true;

            // A changed file name, including a change to or from no document, makes the workspace
            // push that file's stored diagnostics to this parser.
            if (prev?.FileName != document?.FileName)
                OnDocumentFileNameChanged();
        }

        /// <summary>
        /// Creates textmate tokenizer.
        /// In this method descendant classes must load its language grammar and initialize its
        /// own settings.
        /// </summary>
        /// <returns>The textmate tokenizer.</returns>
        protected virtual TextMateTokenizer CreateTokenizer()
        {
            return new TextMateTokenizer()
            {
                SmartFormatChars = SmartFormatChars,
            };
        }

        /// <summary>
        /// Initializes the textmate tokenizer that was previously created by <see cref="CreateTokenizer"/>
        /// method.
        /// </summary>
        protected virtual void InitTokenizer()
        {
        }

        /// <inheritdoc/>
        protected override void InitLexer()
        {
            // The tokenizer has to exist before the base lexer initialization, which may read
            // Scheme or other tokenizer-backed properties.
            tokenizer = CreateTokenizer();
            base.InitLexer();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Pending server requests are cancelled before the tokenizer is released.
            StopParsing(false);

            if (disposing)
            {
                if (tokenizer is not null)
                {
                    tokenizer.Dispose();
                    tokenizer = null;
                }

                // Reading Workspace here creates a workspace if none exists yet, only to
                // disconnect it again.
                Workspace.DisconnectParser(this);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Event handler that is called when <see cref="LspDocument.FileName"/> is changed.
        /// By default this implementation calls <see cref="LspWorkspace.PublishDiagnosticsToParser(LspParser)"/>.
        /// </summary>
        protected virtual void OnDocumentFileNameChanged()
        {
            Workspace.PublishDiagnosticsToParser(this);
        }

        /// <inheritdoc/>
        protected override void GetSyntaxErrors(IList<ISyntaxError> errors, ISyntaxNode? node)
        {
            errors.Clear();
            if (publishedDiagnostics == null)
                return;
            foreach (var x in publishedDiagnostics)
            {
                var e = DiagnosticToSyntaxError(x);

                if (e != null)
                    errors.Add(e);
            }
        }

        /// <summary>
        /// Converts LSP diagnostics object to <see cref="ISyntaxError"/> object.
        /// </summary>
        /// <param name="value">Diagnostic object to convert.</param>
        /// <returns><see cref="ISyntaxError"/> object.</returns>
        protected virtual ISyntaxError? DiagnosticToSyntaxError(Diagnostic value)
        {
            return new SyntaxError()
            {
                Range = value.Range.LspRangeToRange(),
                Description = value.Message,
                Name = value.Code?.LspDiagnosticCodeToString(),
                ErrorCode = value.Code?.LspDiagnosticCodeToString(),
                ErrorType = value.Severity.GetValueOrDefault(DiagnosticSeverity.Information).LspSeverityToErrorType(),
            };
        }

        /// <summary>
        /// Gets document text after opening it in the LSP server.
        /// </summary>
        /// <returns>Document text.</returns>
        protected virtual string GetDocumentText()
        {
            return Strings?.Text ?? string.Empty;
        }

        /// <summary>
        /// Converts folding range value to the instance of <see cref="IRange"/> type.
        /// </summary>
        /// <param name="value">The LSP folding range value.</param>
        /// <returns><see cref="IRange"/> value.</returns>
        protected virtual IOutlineRange LspFoldingRangeToOutlineRange(FoldingRange value)
        {
            return value.LspFoldingRangeToOutlineRange();
        }

        /// <summary>
        /// Gets source line text for given <see cref="Location"/>.
        /// </summary>
        /// <param name="value">Location value with which to retreive source text.</param>
        /// <returns>Source line text.</returns>
        /// <remarks>
        /// If <paramref name="value"/> is not found then empty string is returned.
        /// </remarks>
        protected virtual string GetLocationSourceText(Location value)
        {
            LspDocument? doc = Workspace.TryGetDocumentByFileName(value.Uri.GetFileSystemPath());
            if (doc == null)
                return String.Empty;

            var lines = doc.Strings;
            int i = value.Range.Start.Line;
            // The server line index is checked against the current document, which may be shorter
            // than the text the server saw.
            if (i < 0 || i >= lines.Count)
                return String.Empty;

            return lines[i];
        }

        /// <summary>
        /// Implements smart format calculation, called by <see cref="SimpleTextParser.SmartFormat"/>.
        /// </summary>
        /// <param name="start">Start position.</param>
        /// <param name="end">End position.</param>
        /// <param name="useSpaces">Determines whether to use spaces in tabs.</param>
        /// <param name="spacesInTab">Determines number of spaces in one tab.</param>
        /// <param name="edits">Generated edits.</param>
        /// <param name="cancellationToken">Is used to cancel execution.</param>
        protected async Task SmartFormatAsync(
            Point start,
            Point end,
            bool useSpaces,
            int spacesInTab,
            IList<TextEdit> edits,
            CancellationToken cancellationToken)
        {
            if (LanguageClient is null || Document is null)
                return;

            var serverCapabilities = LanguageClient.ServerSettings?.Capabilities;
            var formattingProvider = serverCapabilities?.DocumentRangeFormattingProvider;
            // The capability is either a bool or an options object. An options value counts as
            // support, and a bool counts only when it is true.
            if (formattingProvider == null || !formattingProvider.IsValue && !formattingProvider.Bool)
                return;

            TextEditContainer? container = null;

            try
            {
                container = await DocumentRangeFormattingExtensions.RequestDocumentRangeFormatting(
                    LanguageClient.TextDocument,
                new DocumentRangeFormattingParams
                {
                    TextDocument = Document.FileName,
                    Range = new LspRange(new Position(start.Y, start.X), new Position(end.Y, end.X)),
                    Options = new FormattingOptions()
                    {
                        TabSize = spacesInTab,
                        InsertSpaces = useSpaces,
                        TrimTrailingWhitespace = false,
                    },
                },
                cancellationToken);
            }
            catch (OmniSharp.Extensions.JsonRpc.Server.RequestException)
            {
            }
            catch (OperationCanceledException)
            {
            }

            if (container == null)
                return;
            foreach (var x in container)
            {
                edits.Add(x);
            }
        }

        /// <summary>
        /// Implements smart format calculation, called by <see cref="SimpleTextParser.SmartFormat"/>.
        /// </summary>
        /// <param name="position">Position of pressed key.</param>
        /// <param name="character">Last pressed character.</param>
        /// <param name="useSpaces">Determines whether to use spaces in tabs.</param>
        /// <param name="spacesInTab">Determines number of spaces in one tab.</param>
        /// <param name="edits">Generated edits.</param>
        /// <param name="cancellationToken">Is used to cancel execution.</param>
        protected async Task SmartFormatAsync(
            Point position,
            string character,
            bool useSpaces,
            int spacesInTab,
            IList<TextEdit> edits,
            CancellationToken cancellationToken)
        {
            if (LanguageClient is null || Document is null)
                return;

            // On-type formatting counts as supported whenever the capability is present at all. It
            // has no bool form to check.
            if (LanguageClient.ServerSettings?.Capabilities?.DocumentOnTypeFormattingProvider == null)
                return;

            TextEditContainer? container = null;

            try
            {
                container = await DocumentOnTypeFormattingExtensions.RequestDocumentOnTypeFormatting(
                    LanguageClient.TextDocument,
                    new DocumentOnTypeFormattingParams
                    {
                        TextDocument = Document.FileName,
                        Position = new Position(position.Y, position.X),
                        Character = character,
                        Options = new FormattingOptions()
                        {
                            TabSize = spacesInTab,
                            InsertSpaces = useSpaces,
                            TrimTrailingWhitespace = false,
                        },
                    },
                    cancellationToken);
            }
            catch (OmniSharp.Extensions.JsonRpc.Server.RequestException)
            {
            }
            catch (OperationCanceledException)
            {
            }

            if (container == null)
                return;
            foreach (var x in container)
            {
                edits.Add(x);
            }
        }

        /// <summary>
        /// Implements outlining calculation, called by <see cref="SimpleTextParser.Outline"/>.
        /// </summary>
        /// <param name="ranges">Generated ranges.</param>
        /// <param name="cancellationToken">Is used to cancel execution.</param>
        protected async Task OutlineAsync(IList<IRange> ranges, CancellationToken cancellationToken)
        {
            if (LanguageClient is null || Document is null)
                return;

            var serverCapabilities = LanguageClient.ServerSettings?.Capabilities;
            var foldingRangeProvider = serverCapabilities?.FoldingRangeProvider;
            if (foldingRangeProvider == null || !foldingRangeProvider.IsValue && !foldingRangeProvider.Bool)
                return;

            Container<FoldingRange>? foldingRanges = null;

            try
            {
                foldingRanges = await FoldingRangeExtensions.RequestFoldingRange(
                    LanguageClient.TextDocument,
                    new FoldingRangeRequestParam
                {
                    TextDocument = Document.FileName,
                },
                    cancellationToken);
            }
            catch (OmniSharp.Extensions.JsonRpc.Server.RequestException)
            {
            }
            catch (OperationCanceledException)
            {
            }

            if (foldingRanges == null)
                return;
            // Each folding range is converted through the virtual converter, so a subclass can
            // change how ranges are mapped.
            foreach (var x in foldingRanges.Select(x => LspFoldingRangeToOutlineRange(x)))
                ranges.Add(x);
        }

        /// <summary>
        /// Finds all references to symbol under the specified <paramref name="position"/>
        /// in the current document only.
        /// If parser does not support looking up for other documents then
        /// property <see cref="ISyntaxParser.SupportsLookupDeclarationAndReferences"/>
        /// must be set to false.
        /// </summary>
        /// <param name="position">The position of symbol for which to find all references.</param>
        /// <param name="references">Returned list that will contain all referenced
        /// symbol locations.</param>
        /// <param name="allDocuments">Determines whether search for references in all workspace documents..</param>
        /// <param name="cancellationToken">Is used to cancel execution.</param>
        protected async Task FindReferencesCoreAsync(
            Point position,
            IRangeList references,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            // Searching all documents uses the server's references request. Searching the current
            // document uses document highlights, which only cover this file.
            if (allDocuments)
                await FindReferencesInAllDocumentsAsync(position, references, cancellationToken);
            else
                await FindReferencesInCurrentDocumentAsync(position, references, cancellationToken);
        }

        /// <summary>
        /// Implements smart format calculation, called by <see cref="SimpleTextParser.SmartFormat"/>.
        /// </summary>
        /// <param name="start">Start position.</param>
        /// <param name="end">End position.</param>
        /// <param name="useSpaces">Determines whether to use spaces in tabs.</param>
        /// <param name="spacesInTab">Determines number of spaces in one tab.</param>
        /// <param name="cancellationToken">Is used to cancel execution.</param>
        protected async Task SmartFormatAsync(
            Point start,
            Point end,
            bool useSpaces,
            int spacesInTab,
            CancellationToken cancellationToken = default)
        {
            var edits = new List<TextEdit>();
            await SmartFormatAsync(
                start,
                end,
               useSpaces,
                spacesInTab,
                edits,
                cancellationToken);

            TextUndoList ops = new();
            foreach (var x in edits)
            {
                // TextEdit ranges are line and character, while Point is X = character and Y =
                // line, so the fields are swapped. For example, line 3 character 5 becomes
                // Point(5, 3).
                ops.Add(new TextUndo(
                    new Point(x.Range.Start.Character, x.Range.Start.Line),
                    new Point(x.Range.End.Character, x.Range.End.Line),
                    x.NewText));
            }

            // Nothing is raised when the server returned no edits or the request failed.
            if (ops.Count > 0)
                Notify(new TextChangesEventArgs(ops));
        }

        /// <summary>
        /// Implements smart format calculation, called by <see cref="SimpleTextParser.SmartFormat"/>.
        /// </summary>
        /// <param name="pos">Position of pressed key.</param>
        /// <param name="key">Key string that is being pressed.</param>
        /// <param name="useSpaces">Determines whether to use spaces in tabs.</param>
        /// <param name="spacesInTab">Determines number of spaces in one tab.</param>
        /// <param name="cancellationToken">Is used to cancel execution.</param>
        protected async Task SmartFormatAsync(
            Point pos,
            string key,
            bool useSpaces,
            int spacesInTab,
            CancellationToken cancellationToken = default)
        {
            var edits = new List<TextEdit>();
            await SmartFormatAsync(
                pos,
                key,
                useSpaces,
                spacesInTab,
                edits,
                cancellationToken);

            TextUndoList ops = new();
            foreach (var x in edits)
            {
                ops.Add(new TextUndo(
                    new Point(x.Range.Start.Character, x.Range.Start.Line),
                    new Point(x.Range.End.Character, x.Range.End.Line),
                    x.NewText));
            }

            if (ops.Count > 0)
                Notify(new TextChangesEventArgs(ops));
        }

        /// <summary>
        /// Finds all references to symbol under the specified <paramref name="position"/>
        /// in the current document only.
        /// </summary>
        /// <param name="position">The position of symbol for which to find all references.</param>
        /// <param name="references">Returned list that will contain all referenced
        /// symbol locations.</param>
        /// <param name="cancellationToken">Is used to cancel execution.</param>
        /// <returns>Task.</returns>
        protected async Task FindReferencesInCurrentDocumentAsync(Point position, IRangeList references, CancellationToken cancellationToken)
        {
            if (LanguageClient is null || Document is null)
                return;
            var serverCapabilities = LanguageClient.ServerSettings?.Capabilities;
            var documentHightlightProvider = serverCapabilities?.DocumentHighlightProvider;
            if (documentHightlightProvider == null || !documentHightlightProvider.IsValue && !documentHightlightProvider.Bool)
                return;

            DocumentHighlightContainer? result = null;

            try
            {
                result = await DocumentHighlightExtensions.RequestDocumentHighlight(
                      LanguageClient.TextDocument,
                      new DocumentHighlightParams()
                      {
                          TextDocument = Document.FileName,
                          Position = new Position(position.Y, position.X),
                      },
                      cancellationToken);
            }
            catch (OmniSharp.Extensions.JsonRpc.Server.RequestException)
            {
            }
            catch (OperationCanceledException)
            {
            }

            if (result == null)
                return;
            // Document highlights cover only the current file. Any highlight kind the server
            // reports is dropped and only the range is kept.
            foreach (var x in result.Select(x => x.Range.LspRangeToRange()))
                references.Add(x);
        }

        /// <summary>
        /// Finds all references to symbol under the specified <paramref name="position"/>
        /// in all open documents.
        /// </summary>
        /// <param name="position">The position of symbol for which to find all references.</param>
        /// <param name="references">Returned list that will contain all referenced
        /// symbol locations.</param>
        /// <param name="cancellationToken">Is used to cancel execution.</param>
        /// <returns>Task.</returns>
        protected async Task FindReferencesInAllDocumentsAsync(Point position, IRangeList references, CancellationToken cancellationToken)
        {
            if (LanguageClient is null || Document is null)
                return;

            var serverCapabilities = LanguageClient.ServerSettings?.Capabilities;
            var referenceProvider = serverCapabilities?.ReferencesProvider;
            if (referenceProvider == null || !referenceProvider.IsValue && !referenceProvider.Bool)
                return;

            LocationContainer? result = null;

            try
            {
                result = await ReferencesExtensions.RequestReferences(
                      LanguageClient.TextDocument,
                      new ReferenceParams()
                      {
                          TextDocument = Document.FileName,
                          Position = new Position(position.Y, position.X),
                          Context = new ReferenceContext { IncludeDeclaration = true },
                      },
                      cancellationToken);
            }
            catch (OmniSharp.Extensions.JsonRpc.Server.RequestException)
            {
            }
            catch (OperationCanceledException)
            {
            }

            if (result == null)
                return;
            // For each location, the line text is looked up in the workspace document for that
            // file. Files the workspace does not track get an empty string.
            foreach (var x in result.Select(x => x.LspLocationToFileRange(GetLocationSourceText(x))))
            {
                references.Add(x);
            }
        }

        private bool SupportsOutlining()
        {
            if (LanguageClient is null)
                return false;
            var serverCapabilities = LanguageClient.ServerSettings?.Capabilities;
            var foldingRangeProvider = serverCapabilities?.FoldingRangeProvider;
            if (foldingRangeProvider == null || !foldingRangeProvider.IsValue && !foldingRangeProvider.Bool)
                return false;

            return true;
        }

        /// <summary>
        /// Builds the document snapshot for the current file name and pushes the current text to
        /// the server. Returns null when there is no file name (an empty name counts as none) or no
        /// language client, and then nothing is sent. The open notification goes out at most once
        /// until Prepare or a subclass clears the opened flag.
        /// </summary>
        private LspDocument? UpdateDocumentCore()
        {
            string? lspPath = GetFileName();
            if (lspPath == null)
                return null;

            var c = LanguageClient;
            if (c == null)
                return null;

            // The flag is set before the open notification is sent, so a throw from
            // DidOpenTextDocument still leaves the document marked open and the notification is
            // not repeated.
            if (!opened)
            {
                opened = true;

                DidOpenTextDocumentExtensions.DidOpenTextDocument(
                    c.TextDocument,
                    new DidOpenTextDocumentParams
                    {
                        TextDocument = new TextDocumentItem
                        {
                            Uri = LspDocumentUri.FromFileSystemPath(lspPath),
                            LanguageId = Workspace.LanguageID,
                            Text = GetDocumentText(),
                            Version = 0,
                        },
                    });
            }

            // A full-text change is sent on every call, including right after the open, so the
            // server always holds the current buffer. Version stays 0 for every change, so a
            // server cannot order changes by version number.
            DidChangeTextDocumentExtensions.DidChangeTextDocument(
                c.TextDocument,
                new DidChangeTextDocumentParams
                {
                    TextDocument = new OptionalVersionedTextDocumentIdentifier
                    {
                        Uri = LspDocumentUri.FromFileSystemPath(lspPath),
                        Version = 0,
                    },
                    ContentChanges = new[]
                    {
                        new TextDocumentContentChangeEvent
                        {
                            // Currently VeldeVik does not support LSP incremental changes
                            // requests, full document text is sent.
                            Text = GetDocumentText(),
                        },
                    },
                });

            return new LspDocument(lspPath, c, Strings);
        }
    }
}

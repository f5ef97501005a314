/*
 * Connects the editor's syntax parser to a TypeScript language service reached through a
 * repository. Document text is pushed to the service by UpdateDocument. Coloring, completion,
 * formatting, fixes, refactors, references and declarations all query the repository and turn its
 * character offsets into line/column points with a TextResolver. Reparsing tokenizes on a worker
 * task, then computes errors, outline ranges and guide lines in parallel, and caches each result
 * under its own lock. A documentChanged flag keeps the service copy from being rebuilt on every
 * query, and each kind of background request owns a cancellation source.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.TypeScript.CodeCompletion;
using Veldevik.Syntax.Parsers.TypeScript.Helpers;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.TypeScript
{
    /// <summary>
    /// NOTE: AutoIndent works as language service returns indentation after pressing Enter.
    /// It cannot handle any changes between those characters.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    [System.Drawing.ToolboxBitmap(typeof(TypeScriptParser), "Images.TS.TsParser.Icon.bmp")]
    public class TypeScriptParser
        : SyntaxParser
    {
        /// <summary>
        /// Created in the constructor and otherwise only cleared when FileName changes; coloring,
        /// caret tracking and the syntax pass all go through this one instance.
        /// </summary>
        private TypeScriptTokenizer? tokenizer;
        /// <summary>
        /// One cancellation source per kind of background request: parse, completion, reference
        /// highlight and code actions. Completion, references and code actions cancel the stored
        /// source before replacing it, and StopParsing cancels and clears all four.
        /// </summary>
        private CancellationTokenSource? parseTokenSource;
        private CancellationTokenSource? completionTokenSource;
        private CancellationTokenSource? referenceTokenSource;
        private CancellationTokenSource? codeActionTokenSource;
        /// <summary>
        /// Offset-to-point converter built from the text at the start of each semantic pass. While
        /// it is null, after construction and after Reset, the Internal fill methods add nothing.
        /// </summary>
        private TextResolver? textResolver;
        /// <summary>
        /// The project passed to the constructor. It is handed to every repository this parser
        /// creates and receives default assembly registrations.
        /// </summary>
        private ITypeScriptProject project;
        /// <summary>
        /// Results of the last semantic pass. Null means either that no pass has run yet or that
        /// the matching option flag is off. Each field is written and read only under its own lock
        /// object below.
        /// </summary>
        private ISyntaxErrors? cachedErrors;
        private IList<IRange>? cachedOutlineRanges;
        private RangeList? cachedGuideLines;
        /// <summary>
        /// Separate lock objects let the three parallel semantic tasks fill their caches without
        /// waiting for each other.
        /// </summary>
        private object cachedErrorsSync = new object();
        private object cachedGuideLinesSync = new object();
        private object cachedOutlineRangesSync = new object();
        /// <summary>
        /// The lock serializes text pushes coming from several threads. updateInProgress makes a
        /// nested call on the same thread, which the re-entrant lock would let through, return at
        /// once.
        /// </summary>
        private object updateDocumentSync = new object();
        private bool updateInProgress;
        /// <summary>
        /// Starts true, so the first query that calls UpdateDocument always sends the text to the
        /// service.
        /// </summary>
        private bool documentChanged = true;
        /// <summary>
        /// Lookup set built from SuppressedDiagnostics so each diagnostic code is checked quickly.
        /// It is null when the array is null, and then nothing is filtered.
        /// </summary>
        private HashSet<int>? suppressedDiagnosticsHashSet;
        private int[]? suppressedDiagnostics;

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeScriptParser"/> class.
        /// </summary>
        public TypeScriptParser()
            : this(TypeScriptProject.DefaultProject)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeScriptParser"/> class.
        /// </summary>
        /// <param name="project">A <see cref="ITypeScriptProject"/>.</param>
        public TypeScriptParser(ITypeScriptProject project)
        {
            // CreateTokenizer is virtual, so a derived override runs here before the derived
            // constructor body has run. The new tokenizer gets the scheme's tokens right away.
            this.tokenizer = this.CreateTokenizer();
            this.tokenizer.UpdateTokens(this.Scheme);
            this.project = project;
            // ScriptKind starts as TS, which is the value ShouldSerializeScriptKind treats as the
            // default.
            this.ResetScriptKind();
        }

        /// <summary>
        /// Gets an instance of <see cref="ITypeScriptRepository"/>.
        /// Thread safe.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ITypeScriptRepository Repository
        {
            get
            {
                // The as-cast yields null instead of throwing when the completion repository is
                // not an ITypeScriptRepository.
                return this.CompletionRepository as ITypeScriptRepository;
            }
        }

        /// <inheritdoc/>
        /// This property has no effect: content is always taken from <see cref="IStringList.Text"/> property.
        public override IStringList? Strings
        {
            get => base.Strings;
            set
            {
                // The comparison is by reference, so only a different list instance marks the
                // document as changed. Assigning the same list again leaves documentChanged
                // untouched.
                if (base.Strings != value)
                {
                    base.Strings = value;
                    this.documentChanged = true;
                }
            }
        }

        /// <inheritdoc/>
        public override string? FileName
        {
            get
            {
                return base.FileName;
            }

            set
            {
                // Nothing happens when the same name is assigned again, so the tokenizer keeps its
                // state.
                if (this.FileName != value)
                {
                    if (this.HasCompletionRepository)
                    {
                        // The repository keeps its own file name. UpdateDocument and HasDocument
                        // use it as the key of the service document, so it is renamed before the
                        // base value changes, and only when a repository already exists.
                        this.Repository.FileName = value;
                    }

                    // Tokens of the previous file no longer apply. Clearing them and raising
                    // documentChanged make the next parse and the next query start from the new
                    // content.
                    this.tokenizer?.Clear();
                    this.documentChanged = true;
                    base.FileName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value which indicates which type of script we will have to process,
        /// if provided file name does not have an extension.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ScriptKind ScriptKind { get; set; }

        /// <summary>
        /// Gets <see cref="TypeScriptTokenizer"/> instance created by <see cref="CreateTokenizer"/> method.
        /// </summary>
        public TypeScriptTokenizer? Tokenizer
        {
            get
            {
                return this.tokenizer;
            }
        }

        /// <summary>
        /// Gets or sets a list for diagnostics that must not cause messages in <see cref="GetSyntaxErrors"/>.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public int[]? SuppressedDiagnostics
        {
            get
            {
                return this.suppressedDiagnostics;
            }

            set
            {
                this.suppressedDiagnostics = value;
                // The set is rebuilt on every assignment, so editing the array's items in place
                // has no effect on filtering until the array is assigned again. Duplicate codes
                // collapse into one entry.
                this.suppressedDiagnosticsHashSet = this.suppressedDiagnostics != null
                    ? new HashSet<int>(this.suppressedDiagnostics)
                    : null;
            }
        }

        /// <inheritdoc/>
        /// <returns>"//".</returns>
        public override string GetSingleLineComment()
        {
            // Used as the line-comment prefix for TypeScript text.
            return "//";
        }

        /// <inheritdoc/>
        public override ICodeCompletionRepository CreateRepository()
        {
            // The repository receives this parser, the shared project and the ScriptKind value
            // current at creation time.
            return new TypeScriptRepository(this, project, this.ScriptKind, true);
        }

        /// <summary>
        /// Loads information from the given file and replaces all the document content.
        /// </summary>
        /// <param name="fileName">The name of the file to load. </param>
        /// <param name="encoding">The character encoding to use when loading the file.</param>
        /// <returns>True if the operation succeeds; otherwise false.</returns>
        public override bool LoadFile(string fileName, Encoding? encoding)
        {
            // Setting FileName first renames the service document and clears the tokens; only then
            // does the base class load the text.
            this.FileName = fileName;
            return base.LoadFile(fileName, encoding);
        }

        /// <summary>
        /// Resets the <see cref="ParseInterval"/> property to its default value.
        /// </summary>
        public override void ResetParseInterval()
        {
            // Together with ShouldSerializeParseInterval, this treats the TypeScript default
            // interval as the value that is not persisted.
            this.ParseInterval = TypeScriptConsts.DefaultParseInterval;
        }

        /// <summary>
        /// Determines whether the <see cref="ParseInterval"/> property should be persisted.
        /// </summary>
        /// <returns>True if the <see cref="ParseInterval"/> property should be
        /// persisted; otherwise false. </returns>
        public override bool ShouldSerializeParseInterval()
        {
            return this.ParseInterval != TypeScriptConsts.DefaultParseInterval;
        }

        /// <inheritdoc/>
        public override bool IsCodeCompletionChar(char ch, byte style, ref int interval)
        {
            // Support "*" vs "/**"
            if (style == TsTokenStyle.BlockComment && ch == '*')
            {
                return true;
            }

            // Every other character and style is decided by the base rules and may adjust
            // interval.
            return base.IsCodeCompletionChar(ch, style, ref interval);
        }

        /// <inheritdoc/>
        public override void ReparseText(bool useThread, int first, int last)
        {
            // The useThread flag is not read: reparsing always starts through ReparseTextAsync,
            // which returns at its first await.
            this.ReparseTextAsync(first, last);
        }

        /// <inheritdoc/>
        public override void ReparseText()
        {
            // Full synchronous reparse of syntax and semantics. The caller is blocked until both
            // passes finish.
            this.ReparseSyntax(true);
        }

        /// <inheritdoc/>
        public override void Reset()
        {
            // Dropping the resolver makes GetSyntaxErrorsInternal, OutlineInternal and
            // ProcessGuideLines add nothing until the next semantic pass builds a new one.
            base.Reset();
            this.textResolver = null;
        }

        /// <inheritdoc/>
        public override int ParseText(int state, int line, string str, ref StringItemInfo[]? colorData)
        {
            // An empty line carries no tokens, so the incoming lexer state is passed through.
            if (string.IsNullOrEmpty(str))
            {
                return state;
            }

            // Colors come from tokens the tokenizer already parsed for this line number, not from
            // str. Before the tokenizer is initialized, colorData is left as it was. The state
            // value is returned unchanged on every path.
            if (this.tokenizer!.Initialized)
            {
                this.tokenizer.ParseText(line, ref colorData);
            }

            return state;
        }

        /// <summary>
        /// Stops parser and release associated resources.
        /// </summary>
        /// <remarks>
        /// Must be implemented in the derived classes.
        /// Call base class's method implementation when implementing in the derived class.
        /// </remarks>
        public override void StopParsing()
        {
            base.StopParsing();
            // Each source is read into a local before it is cancelled, and the field is cleared
            // afterwards, so the next request of that kind creates a fresh source.
            var cts = this.parseTokenSource;
            if (cts != null)
            {
                cts.Cancel();
                this.parseTokenSource = null;
            }

            cts = this.referenceTokenSource;
            if (cts != null)
            {
                cts.Cancel();
                this.referenceTokenSource = null;
            }

            cts = this.codeActionTokenSource;
            if (cts != null)
            {
                cts.Cancel();
                this.codeActionTokenSource = null;
            }

            cts = this.completionTokenSource;
            if (cts != null)
            {
                cts.Cancel();
                this.completionTokenSource = null;
            }
        }

        /// <inheritdoc/>
        public override int Outline(IList<IRange> ranges)
        {
            lock (this.cachedOutlineRangesSync)
            {
                // When outlining has not run or is switched off, this returns 0 and leaves ranges
                // untouched. Otherwise ranges is replaced by a copy taken under the lock, so a
                // parse in progress cannot swap the cache while it is being copied.
                if (this.cachedOutlineRanges != null)
                {
                    ranges.Clear();
                    foreach (var item in this.cachedOutlineRanges)
                    {
                        ranges.Add(item);
                    }

                    return ranges.Count;
                }
            }

            return 0;
        }

        /// <inheritdoc/>
        public override IList<ICodeFix>? GetCodeFixes(ISyntaxError error, bool allDocuments = false)
        {
            // Pending edits are pushed first, so the service computes fixes against the current
            // text.
            this.UpdateDocument(false);

            // Null means the service offered no fix at all. An empty list can still come back when
            // every fix's changes fall in files that TryFindResolver skips.
            var codeFixes = this.Repository.GetCodeFixesAtPosition(error);
            if (codeFixes == null || !codeFixes.Any())
            {
                return null;
            }

            var result = new List<ICodeFix>();
            // Canonical form of this document's path, built as full path then Uri.LocalPath.
            // TryFindResolver compares against it to recognise changes aimed at the open editor
            // text. An unnamed document uses an empty string.
            string canonicalPath = string.IsNullOrEmpty(this.FileName)
                ? string.Empty
                : new Uri(Path.GetFullPath(this.FileName!)).LocalPath;
            // One resolver per file is kept for the whole call, so many changes in the same file
            // convert offsets against a single copy of its text.
            IDictionary<string, TextResolver> resolvers = new Dictionary<string, TextResolver>();
            foreach (var item in codeFixes)
            {
                CodeFix codeFix = new();
                codeFix.Description = item.Description;

                foreach (var changes in item.Changes)
                {
                    string fileName = changes.FileName;
                    // TryFindResolver rewrites fileName to its canonical full path, and that form
                    // ends up in each TextUndo. For other files it returns null when allDocuments
                    // is false, so their changes are skipped.
                    var textResolver = this.TryFindResolver(resolvers, canonicalPath, ref fileName, allDocuments);
                    if (textResolver != null)
                    {
                        foreach (var change in changes.TextChanges)
                        {
                            // Service spans are character offsets into the whole file. The
                            // resolver turns start and end into line/column points for the
                            // editor's undo records.
                            codeFix.TextChanges.Add(new TextUndo()
                            {
                                StartPt = textResolver.TextToPoint(change.Span.Start),
                                EndPt = textResolver.TextToPoint(change.Span.End),
                                Text = change.NewText,
                                FileName = fileName,
                            });
                        }
                    }
                }

                // A fix with no convertible change is not offered.
                if (codeFix.TextChanges.Count > 0)
                {
                    result.Add(codeFix);
                }
            }

            // Non-null here, though possibly empty.
            return result;
        }

        /// <inheritdoc/>
        public override bool HasCodeFixes(ISyntaxError error, bool allDocuments = false)
        {
            // Only asks whether the service has fixes. It does not resolve the files their changes
            // target, so it can answer true where GetCodeFixes later returns an empty list.
            this.UpdateDocument(false);

            var codeFixes = this.Repository.GetCodeFixesAtPosition(error);
            return codeFixes != null && codeFixes.Any();
        }

        /// <inheritdoc/>
        public override IList<ICodeRefactor>? GetCodeRefactors(System.Drawing.Point startPos, System.Drawing.Point endPos, bool allDocuments)
        {
            this.UpdateDocument(false);

            // The service lists refactors that each carry one or more actions; every action
            // becomes its own entry that shares the refactor's name and description.
            var refactors = this.Repository.GetApplicableRefactors(startPos, endPos);

            if (refactors == null || !refactors.Any())
            {
                // Null, not an empty list, when the service has nothing for this selection.
                return null;
            }

            var result = new List<ICodeRefactor>();
            foreach (var item in refactors)
            {
                foreach (var action in item.Actions)
                {
                    CodeRefactor refactor = new();
                    refactor.Name = item.Name;
                    refactor.Description = item.Description;
                    refactor.ActionName = action.Name;
                    refactor.ActionDescription = action.Description;
                    refactor.Position = startPos;
                    refactor.EndPos = endPos;
                    // No edits are computed at this point. Each entry carries a delegate to
                    // GetTextChangesForRefactor, so the service is asked for edits only when that
                    // delegate is invoked with the chosen refactor.
                    refactor.TextChangesFunc = this.GetTextChangesForRefactor;
                    result.Add(refactor);
                }
            }

            return result;
        }

        /// <inheritdoc/>
        public override bool HasCodeRefactors(System.Drawing.Point startPos, System.Drawing.Point endPos, bool allDocuments = false)
        {
            // Pending edits are pushed first so the answer matches what GetCodeRefactors will
            // return for the same range.
            this.UpdateDocument(false);

            var refactors = this.Repository.GetApplicableRefactors(startPos, endPos);
            return refactors != null && refactors.Any();
        }

        /// <summary>
        /// Gets a list of syntax errors in the text.
        /// Returns the number of items added to the List.
        /// </summary>
        /// <param name="errors">A List where all errors will be added.
        /// Must be implemented in the derived class.
        /// </param>
        /// <returns>Number of items in <paramref name="errors"/>.</returns>
        public override int GetSyntaxErrors(IList<ISyntaxError> errors)
        {
            // Serves the result of the last semantic pass when one exists. cachedErrors is also
            // null when ReportErrors is off, and then errors are computed directly below.
            lock (this.cachedErrorsSync)
            {
                if (this.cachedErrors != null)
                {
                    // The caller's list is replaced, not appended to, on the cached path.
                    errors.Clear();
                    foreach (var item in this.cachedErrors)
                    {
                        errors.Add(item);
                    }

                    return errors.Count;
                }
            }

            // This path appends without clearing errors, so the returned count includes items the
            // list already held. Before the first semantic pass the resolver is null and nothing
            // is added.
            this.GetSyntaxErrorsInternal(errors);

            return errors.Count;
        }

        /// <summary>
        /// Code completion command for the given command text and position.
        /// </summary>
        /// <param name="text">The command string.</param>
        /// <param name="position">The caret position in the text.</param>
        /// <param name="textData">Token styles for <paramref name="text"/> (null if not available).</param>
        /// <param name="e">A <see cref="CodeCompletionArgs"/> with result.</param>
        public override void CodeCompletion(string text, StringItemInfo[]? textData, System.Drawing.Point position, CodeCompletionArgs e)
        {
            // Without text there is nothing to complete, and e is left unchanged.
            if (this.Strings == null)
            {
                return;
            }

            // A newer completion request cancels the previous one. The older DoCodeCompletion sees
            // the cancellation after its next awaited service call and drops its result.
            if (this.completionTokenSource != null)
            {
                this.completionTokenSource.Cancel();
            }

            this.completionTokenSource = new CancellationTokenSource();
            // DoCodeCompletion is async void, so this call returns at its first await. Results
            // reach the editor through e and Notify, not through a return value.
            this.DoCodeCompletion(text, position, e, this.completionTokenSource.Token, e.AllowAsync);
        }

        /// <summary>
        /// Executes code completion command for the given command text and position
        /// using the supplied <see cref="CancellationToken"/>.
        /// </summary>
        /// <param name="text">The command string.</param>
        /// <param name="position">The caret position in the text.</param>
        /// <param name="e">A <see cref="CodeCompletionArgs"/> with result.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <param name="async">Should code completion use an asynchronous op.</param>
        public async void DoCodeCompletion(
            string text,
            System.Drawing.Point position,
            CodeCompletionArgs e,
            CancellationToken cancellationToken,
            bool async)
        {
            try
            {
                // None ends the request before any service call or document push.
                e.CompletionType = this.GetCompletionType(e);

                if (e.CompletionType == CodeCompletionType.None)
                {
                    return;
                }

                if (e.NeedReparse)
                {
                    // Pushes the text even when documentChanged is false, so the service sees the
                    // keystroke that triggered completion.
                    this.UpdateDocument(true);
                }

                switch (e.CompletionType)
                {
                    // Completion list members
                    case CodeCompletionType.ListMembers:
                    case CodeCompletionType.AfterCharacter:
                    case CodeCompletionType.TripleSlashReference:
                        {
                            IEnumerable<Veldevik.Common.TypeScript.Types.CompletionEntry>? completions = null;
                            // The service call moves to a worker thread only when async is
                            // requested. The check after it turns a superseded request into an
                            // OperationCanceledException, which the catch at the end swallows.
                            if (async)
                            {
                                await Task.Run(
                                    () => completions = this.Repository.GetCompletionsAtPosition(position));
                                cancellationToken.ThrowIfCancellationRequested();
                            }
                            else
                            {
                                completions = this.Repository.GetCompletionsAtPosition(position);
                            }

                            // Nothing is shown when the service returns no entries; e keeps
                            // whatever the caller put in it.
                            if (completions != null && completions.Any())
                            {
                                ListMembers members = new ListMembers();
                                // FillMembers converts service entries into list items and reports
                                // the index of the item to preselect.
                                this.Repository.FillMembers(
                                    completions,
                                    members,
                                    position,
                                    out int selIndex);
                                e.Provider = members;
                                e.ToolTip = false;
                                members.ShowDescriptions = true;
                                members.SelIndex = selIndex;
                                e.NeedShow = members.Count > 0;
                                // Start and end span the identifier around the caret, so choosing
                                // an item replaces the part already typed.
                                e.StartPosition = this.CalculateListMembersPosition(position, text);
                                e.EndPosition = this.CalculateListMembersEndPosition(position, text);
                            }

                            break;
                        }

                    // Brace complete
                    case CodeCompletionType.CompleteBrace:
                        {
                            char matchingChar = e.KeyChar;
                            // The check uses the column before the caret, where the opening quote
                            // has just been typed; Math.Max keeps column 0 from going negative.
                            // Example: typing a quote at column 5 asks about column 4.
                            if (this.Repository.IsValidBraceCompletionAtPosition(new System.Drawing.Point(Math.Max(position.X - 1, 0), position.Y), matchingChar, out var closingBrace))
                            {
                                // Start and end are both the caret, so inserting the text replaces
                                // nothing.
                                e.EndPosition = e.StartPosition = position;
                                e.Provider = new BraceInfo();
                                ((BraceInfo)e.Provider).Brace = SyntaxConsts.DefaultCaretAndSelectSymbol + closingBrace.ToString();
                                e.SelIndex = 0;
                                // Zero interval shows the result without delay.
                                e.Interval = 0;
                                e.NeedShow = true;
                            }
                            break;
                        }

                    // Signature helper
                    case CodeCompletionType.ParameterInfo:
                    case CodeCompletionType.CommaAndParam:
                        {
                            // Signature help is anchored at the caret for both '(' and a comma
                            // inside the argument list.
                            e.StartPosition = e.DisplayPosition = position;
                            Veldevik.Common.TypeScript.Types.SignatureHelpItems? items = null;
                            if (async)
                            {
                                await Task.Run(
                                    () => items = this.Repository.GetSignatureHelpItems(position));
                                cancellationToken.ThrowIfCancellationRequested();
                            }
                            else
                            {
                                items = this.Repository.GetSignatureHelpItems(position);
                            }

                            // No provider is set when the service returns no signatures.
                            if (items is not null && items.Items.Count > 0)
                            {
                                ParameterInfo parameterInfo = new();
                                // FillParameterInfo converts the service's signature items into
                                // the provider's entries for this position.
                                this.Repository.FillParameterInfo(items, parameterInfo, position);
                                e.Provider = parameterInfo;
                                e.ToolTip = true;
                                e.NeedShow = parameterInfo.Count > 0;
                            }

                            break;
                        }

                    // Quick info
                    case CodeCompletionType.QuickInfo:
                        {
                            // The async path fetches raw QuickInfo on a worker thread and converts
                            // it after the await. The synchronous path lets the repository do both
                            // steps in QuickInfo(position).
                            if (async)
                            {
                                Veldevik.Common.TypeScript.Types.QuickInfo? info = null;
                                await Task.Run(() => info = this.Repository.GetQuickInfoAtPosition(position));

                                cancellationToken.ThrowIfCancellationRequested();

                                e.Provider = this.Repository.GetQuickInfo(info);
                            }
                            else
                            {
                                e.Provider = this.Repository.QuickInfo(position);
                            }

                            // A null provider or an empty one is not shown.
                            e.NeedShow = e.Provider is not null && e.Provider.Count > 0;
                            e.ToolTip = true;
                            // Quick info waits for the standard completion delay before showing,
                            // unlike the brace case, which uses 0.
                            e.Interval = SyntaxConsts.DefaultCompletionDelay;
                            break;
                        }

                    // Documentation comment
                    case CodeCompletionType.FunctionDocumentationComment:
                        {
                            string comment = this.GetXmlComment();
                            if (comment != string.Empty && this.IsCommentEndAt(text, comment, position.X))
                            {
                                // The finally block always ends the update, even when the service
                                // call throws or the request is cancelled.
                                this.BeginUpdate();
                                try
                                {
                                    // The service copy of the text gets this line emptied before
                                    // the template is requested at column 0 of the same line. The
                                    // editor's own lines are not changed.
                                    bool removed = this.RemoveDocumentCommentAt(position.Y);
                                    TextInsertion? insert = null;
                                    if (async)
                                    {
                                        await Task.Run(
                                            () => insert = this.Repository.GetDocCommentTemplateAtPosition(
                                                new System.Drawing.Point(0, position.Y)));
                                        cancellationToken.ThrowIfCancellationRequested();
                                    }
                                    else
                                    {
                                        insert = this.Repository.GetDocCommentTemplateAtPosition(
                                            new System.Drawing.Point(0, position.Y));
                                    }

                                    if (insert is not null)
                                    {
                                        e.EndPosition = position;
                                        // Start moves back over the typed comment start so the
                                        // template replaces it. A caret at column 7 with a
                                        // three-character start gives a range beginning at column
                                        // 4.
                                        e.StartPosition = new System.Drawing.Point(
                                            Math.Max(0, position.X - comment.Length), position.Y);
                                        e.Provider = new CommentInfo();
                                        ((CommentInfo)e.Provider).Text = insert.NewText;
                                        e.NeedShow = e.Provider is not null && e.Provider.Count > 0;
                                        e.SelIndex = 0;
                                    }

                                    // Restores the real editor text in the service after the
                                    // temporary copy with the blanked line.
                                    if (removed)
                                    {
                                        this.UpdateDocument(true);
                                    }
                                }
                                finally
                                {
                                    this.EndUpdate();
                                }
                            }

                            break;
                        }

                    // Code fixes
                    case CodeCompletionType.RenderCodeFixes:
                        {
                            // CustomData carries the error under the caret. Without one, no fixes
                            // are requested and nothing is shown.
                            ISyntaxError? error = e.CustomData as ISyntaxError;
                            if (error is not null)
                            {
                                IList<ICodeFix>? fixes = null;
                                if (async)
                                {
                                    await Task.Run(
                                        () => fixes = this.GetCodeFixes(
                                            error,
                                            e.AllowMultipleDocuments));
                                    cancellationToken.ThrowIfCancellationRequested();
                                }
                                else
                                {
                                    // Fixes are converted to editor points by GetCodeFixes, so
                                    // only fixes with applicable changes are returned.
                                    fixes = this.GetCodeFixes(error, e.AllowMultipleDocuments);
                                }

                                if (fixes is not null && fixes.Count > 0)
                                {
                                    CodeActionItems items = new();
                                    // FillCodeFixes turns each fix into a menu item of the action
                                    // list.
                                    this.Repository.FillCodeFixes(fixes, items);
                                    e.Provider = items;
                                    e.ToolTip = false;
                                    // Code actions are shown as a button list rather than a
                                    // tooltip.
                                    e.Button = true;
                                    items.ShowDescriptions = true;
                                    e.NeedShow = items.Count > 0;
                                }
                            }

                            break;
                        }

                    // Code refactors
                    case CodeCompletionType.RenderCodeRefactors:
                        {
                            // The selection stored in e's start and end positions is the range the
                            // service examines.
                            IList<ICodeRefactor>? refactors = null;
                            if (async)
                            {
                                await Task.Run(
                                    () => refactors = this.GetCodeRefactors(
                                        e.StartPosition, e.EndPosition, e.AllowMultipleDocuments));
                                cancellationToken.ThrowIfCancellationRequested();
                            }
                            else
                            {
                                refactors = this.GetCodeRefactors(e.StartPosition, e.EndPosition, e.AllowMultipleDocuments);
                            }

                            if (refactors is not null && refactors.Count > 0)
                            {
                                CodeActionItems items = new();
                                this.Repository.FillCodeRefactors(refactors, items);
                                e.Provider = items;
                                e.ToolTip = false;
                                e.Button = true;
                                items.ShowDescriptions = true;
                                e.NeedShow = items.Count > 0;
                            }

                            break;
                        }

                    // Code fixes and refactors
                    case CodeCompletionType.RenderCodeFixesAndRefactors:
                        {
                            ISyntaxError? error = e.CustomData as ISyntaxError;
                            // A single list collects both kinds of actions; it stays null until at
                            // least one fix or refactor is found.
                            CodeActionItems? codeActions = null;
                            if (error is not null)
                            {
                                IList<ICodeFix>? fixes = null;
                                if (async)
                                {
                                    await Task.Run(
                                        () => fixes = this.GetCodeFixes(
                                            error,
                                            e.AllowMultipleDocuments));
                                    cancellationToken.ThrowIfCancellationRequested();
                                }
                                else
                                {
                                    fixes = this.GetCodeFixes(error, e.AllowMultipleDocuments);
                                }

                                if (fixes != null && fixes.Any())
                                {
                                    // Fixes are added first, so they lead the combined list.
                                    codeActions = new CodeActionItems();
                                    this.Repository.FillCodeFixes(fixes, codeActions);
                                }
                            }

                            IList<ICodeRefactor>? refactors = null;
                            if (async)
                            {
                                await Task.Run(
                                    () => refactors = this.GetCodeRefactors(
                                        e.StartPosition,
                                        e.EndPosition,
                                        e.AllowMultipleDocuments));
                                cancellationToken.ThrowIfCancellationRequested();
                            }
                            else
                            {
                                refactors = this.GetCodeRefactors(
                                    e.StartPosition,
                                    e.EndPosition,
                                    e.AllowMultipleDocuments);
                            }

                            if (refactors != null && refactors.Any())
                            {
                                if (codeActions == null)
                                {
                                    codeActions = new CodeActionItems();
                                }

                                // When fixes are already listed, an empty CodeActionItem is placed
                                // between the fixes and the refactors.
                                if (codeActions.Count > 0)
                                {
                                    codeActions.Add(new CodeActionItem());
                                }

                                this.Repository.FillCodeRefactors(refactors, codeActions);
                            }

                            // When neither fixes nor refactors were found, e is left unchanged.
                            if (codeActions != null)
                            {
                                e.Provider = codeActions;
                                e.ToolTip = false;
                                e.Button = true;
                                codeActions.ShowDescriptions = true;
                                e.NeedShow = codeActions.Count > 0;
                            }

                            break;
                        }
                }

                // The editor is notified only when there is something to show and the caller asked
                // for notification.
                if (e.NeedShow && e.Notify)
                {
                    this.Notify(e);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Returns string typed in XML comment.
        /// </summary>
        /// <returns>"/**".</returns>
        public virtual string GetXmlComment()
        {
            // Derived parsers can override this to change the sequence that triggers the
            // documentation template.
            return TypeScriptConsts.DefaultTypeScriptXmlCommentStart;
        }

        /// <inheritdoc/>
        public override bool SmartFormat(ref System.Drawing.Point position, bool useSpace, int spacesInTab, ITextUndoList operations, string key = "")
        {
            // Without text, nothing is formatted and the caret stays put.
            if (this.Strings == null)
            {
                return false;
            }

            // The service must see the current text, since every formatting offset refers to it.
            this.UpdateDocument(false);

            IEnumerable<TextChange>? changes;
            int positionX, positionY;
            string? newText;
            // Without a key, the node found just before the caret is reformatted as a whole. With
            // a key, only the edits the service suggests after that keystroke are collected.
            if (string.IsNullOrEmpty(key))
            {
                // positionX is the offset of the character before the caret, used to find the
                // node. positionY is the caret offset that is tracked through the edits.
                positionX = this.Repository.GetPositionOfLineAndCharacter(
                    new System.Drawing.Point(Math.Max(0, position.X - 1), position.Y));
                positionY = this.Repository.GetPositionOfLineAndCharacter(position);
                var nodeData = this.Repository.GetSmartFormatSymbol(positionX);

                // With no node at that offset there is nothing to format.
                if (nodeData == null)
                {
                    return false;
                }

                int start = nodeData.Start;
                int end = nodeData.End;
                changes = this.Repository.GetFormattingEditsForRange(start, end, useSpace,
                    spacesInTab, true, out newText);
            }
            else
            {
                positionX = this.Repository.GetPositionOfLineAndCharacter(position);
                // For keystroke formatting the tracked offset is the caret itself.
                positionY = positionX;
                changes = this.Repository.GetFormattingEditsAfterKeystroke(
                    positionX, key, useSpace, spacesInTab, true, out newText);
            }

            if (changes != null && changes.Any())
            {
                // positionX now keeps the original caret offset for comparisons, while positionY
                // is shifted by each edit that starts at or before it. Example: with the caret at
                // offset 20, an edit replacing offsets 10 to 12 with one space moves it to 20 - 2
                // + 1 = 19.
                positionX = positionY;
                // Undo points are computed from the current editor text, in which the service
                // spans are expressed.
                TextResolver resolver = new TextResolver(this.Strings);

                foreach (var change in changes)
                {
                    operations.Add(new TextUndo(resolver.TextToPoint(change.Span.Start),
                        resolver.TextToPoint(change.Span.End),
                        change.NewText,
                        null));
                    if (positionX >= change.Span.Start)
                    {
                        positionY += -(change.Span.End - change.Span.Start) + change.NewText.Length;
                    }
                }

                // The new caret point is resolved against newText, the formatted text returned by
                // the service. The offset is clamped to its length so it cannot point past the
                // end.
                resolver = new TextResolver(newText);
                positionY = Math.Min(positionY, newText.Length);

                position = resolver.TextToPoint(positionY);
                return true;
            }

            // False when the service proposed no edits, and position is left unchanged.
            return false;
        }

        /// <inheritdoc/>
        public override bool SmartFormat(ref System.Drawing.Point start, ref System.Drawing.Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations)
        {
            // Without text, nothing is formatted and start and end stay put.
            if (this.Strings == null)
            {
                return false;
            }

            this.UpdateDocument(false);

            // Formats the text between start and end, adds one undo record per edit, and moves end
            // to where the original end offset lands in the formatted text. start is not moved.
            TextResolver resolver = new TextResolver(this.Strings);
            int positionX = this.Repository.GetPositionOfLineAndCharacter(start);
            int positionY = this.Repository.GetPositionOfLineAndCharacter(end);

            var changes = this.Repository.GetFormattingEditsForRange(
                positionX, positionY, useSpaces, spacesInTab, true, out string newText);

            // endPosition keeps the original end offset for comparisons, while positionY
            // accumulates the length change of each edit at or before it.
            int endPosition = positionY;

            foreach (var change in changes)
            {
                operations.Add(new TextUndo(resolver.TextToPoint(change.Span.Start),
                    resolver.TextToPoint(change.Span.End),
                    change.NewText,
                    null));
                if (endPosition >= change.Span.Start)
                {
                    positionY += -(change.Span.End - change.Span.Start) + change.NewText.Length;
                }
            }

            // The end is resolved in the formatted text and clamped to its length. True is
            // returned even when the service proposed no edits.
            resolver = new TextResolver(newText);
            positionY = Math.Min(positionY, newText.Length);

            end = resolver.TextToPoint(positionY);
            return true;
        }

        /// <inheritdoc/>
        public override string GetSmartIndentString(int index, bool autoIndent, bool useSpaces, int spacesInTab)
        {
            this.UpdateDocument(false);

            // The service returns the indentation width of the given line in columns.
            int spaces = this.Repository.GetIndentationAtPosition(
                new System.Drawing.Point(0, index), useSpaces, spacesInTab);

            string space = new string(' ', spacesInTab);
            string str = new string(' ', spaces);

            // With tabs, each full run of spacesInTab spaces becomes one tab and the remainder
            // stays as spaces. Ten columns with four per tab give two tabs and two spaces.
            if (!useSpaces)
            {
                return str.Replace(space, "\t");
            }

            return str;
        }

        /// <inheritdoc/>
        public override void PositionChanged(int x, int y, int deltaX, int deltaY)
        {
            base.PositionChanged(x, y, deltaX, deltaY);
            // The tokenizer is also given the character now under the caret, or '\0' past the end
            // of the line.
            this.tokenizer!.PositionChanged(x, y, deltaX, deltaY, this.GetCurrentChar(x, y));
        }

        /// <inheritdoc/>
        public override int GetStructureGuideLines(IList<IRange> guideLines)
        {
            // The list is cleared first, so with guide lines off or not yet computed the result is
            // empty and 0 is returned.
            guideLines.Clear();
            lock (this.cachedGuideLinesSync)
            {
                if (this.cachedGuideLines is not null)
                {
                    // Read under the lock, so a parse in progress cannot replace the cached list
                    // while it is being copied.
                    this.cachedGuideLines.GetRanges(guideLines);
                }
            }

            return guideLines.Count;
        }

        /// <summary>
        /// Gets all references found at position.
        /// </summary>
        /// <param name="position">Zero-based position wherein references are searched.</param>
        /// <param name="references">A list to fill references data.</param>
        /// <param name="allDocuments"><c>True</c> to find in all documents.</param>
        /// <returns>Number of items in <paramref name="references"/>.</returns>
        public override int FindReferences(System.Drawing.Point position, IRangeList references, bool allDocuments = false)
        {
            // Delegates to the protected overload and appends its ranges. references is not
            // cleared, so the count includes any earlier items.
            IRangeList? allReferences = this.FindReferences(position, allDocuments);
            if (allReferences is not null)
            {
                foreach (var reference in allReferences)
                {
                    references.Add(reference);
                }
            }

            return references.Count;
        }

        /// <summary>
        /// Gets all references found at position and notifies the <see cref="INotifyConsumer"/>.
        /// </summary>
        /// <param name="position">Zero-based position wherein references are searched.</param>
        public override async void FindReferences(System.Drawing.Point position)
        {
            // A new highlight request cancels the one still running.
            if (this.referenceTokenSource != null)
            {
                this.referenceTokenSource.Cancel();
            }

            this.referenceTokenSource = new System.Threading.CancellationTokenSource();
            System.Threading.CancellationToken cancellationToken = this.referenceTokenSource.Token;

            try
            {
                // The search runs on a worker thread and covers only occurrences in the current
                // document.
                IRangeList? allReferences = await Task.Run(() => this.FindReferences(position, false), cancellationToken);

                // If a newer request started during the search, this token is cancelled and the
                // stale result is dropped.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (allReferences is not null)
                {
                    // The protected FindReferences returns a list on every path, so an empty
                    // result is sent as well.
                    this.Notify(new HighlightReferencesEventArgs(allReferences, position));
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Gets all code actions found at position.
        /// </summary>
        /// <param name="position">Zero-based position wherein code actions are searched.</param>
        /// <param name="startPos">Zero-based selection start position wherein code actions are searched.</param>
        /// <param name="endPos">Zero-based selection end position wherein code actions are searched.</param>
        /// <param name="error">An error or null.</param>
        /// <param name="allDocuments"><c>True</c> to find actions in all documents.</param>
        public override async void FindCodeActions(System.Drawing.Point position, System.Drawing.Point startPos, System.Drawing.Point endPos, ISyntaxError? error, bool allDocuments = false)
        {
            // Code actions follow the same latest-wins scheme as reference highlighting.
            if (this.codeActionTokenSource != null)
            {
                this.codeActionTokenSource.Cancel();
            }

            this.codeActionTokenSource = new System.Threading.CancellationTokenSource();
            System.Threading.CancellationToken cancellationToken = this.codeActionTokenSource.Token;

            try
            {
                bool hasFixes = false;
                // Fixes are looked for only when an error is supplied; otherwise hasFixes stays
                // false.
                if (error is not null)
                {
                    hasFixes = await Task.Run(() => this.HasCodeFixes(error, allDocuments), cancellationToken);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                }

                // A negative start column means there is no selection, so the caret position
                // becomes the range start.
                if (startPos.X < 0 || startPos.X < 0)
                {
                    startPos = position;
                }

                bool hasRefactors =
                    await Task.Run(() => this.HasCodeRefactors(startPos, endPos, allDocuments), cancellationToken);

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // The editor is notified only when at least one fix or refactor exists. The event
                // carries both flags.
                if (hasFixes || hasRefactors)
                {
                    this.Notify(new CodeActionEventArgs(position, startPos, endPos, error, hasFixes, hasRefactors));
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <inheritdoc/>
        public override IRange GetActiveStatementAt(System.Drawing.Point position)
        {
            // When no statement is found at the position, an empty Range is returned. Otherwise
            // the span's offsets are turned into line and column by the repository.
            var span = this.Repository.GetBreakpointStatementAtPosition(position);

            if (span is null)
            {
                return new Range();
            }

            var pt = this.Repository.GetLineAndCharacterOfPosition(span.Start);
            var end = this.Repository.GetLineAndCharacterOfPosition(span.End);

            return new Range(pt, end);
        }

        /// <inheritdoc/>
        public override SymbolLocation? FindDeclaration(System.Drawing.Point position, bool includeNonSource = false)
        {
            // Only the first definition the service reports is used.
            DefinitionInfo? definition = this.TryFindDeclaration(position);

            if (definition is not null)
            {
                // Same canonical form as in GetCodeFixes, so the declaration's file can be matched
                // with the open document.
                string? canonicalPath = string.IsNullOrEmpty(this.FileName)
                    ? string.Empty
                    : new Uri(Path.GetFullPath(this.FileName!)).LocalPath;
                var path = definition.FileName;
                // Null resolvers and allDocuments true let a declaration in any readable file be
                // resolved. The call also canonicalizes path.
                var textResolver = this.TryFindResolver(null, canonicalPath, ref path, true);
                if (textResolver is not null)
                {
                    // position is reused to hold the declaration's line and column. The
                    // includeNonSource branch below is reached only when no resolver was found, so
                    // it returns the caller's original position.
                    position = textResolver.TextToPoint(definition.TextSpan.Start);

                    return new SymbolLocation()
                    {
                        FileName = new Uri(Path.GetFullPath(definition.FileName!)).LocalPath,
                        Line = position.Y,
                        Column = position.X,
                        Symbol = definition,
                    };
                }

                // A declaration whose text cannot be resolved is returned without a file name only
                // when includeNonSource is set; otherwise the result is null.
                if (includeNonSource)
                {
                    return new SymbolLocation()
                    {
                        Line = position.Y,
                        Column = position.X,
                        Symbol = definition,
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a value which indicates whether declaration can be found at given position.
        /// </summary>
        /// <param name="position">Zero-based position wherein declaration are searched.</param>
        /// <returns>
        /// <c>True</c> if can be found; <c>false</c> otherwise.
        /// </returns>
        public virtual bool CanFindDeclaration(System.Drawing.Point position)
        {
            // Runs the same service query as FindDeclaration, including the document push, but
            // keeps only whether a definition exists.
            return this.TryFindDeclaration(position) is not null;
        }

        /// <inheritdoc/>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            // These characters are decided before CodeCompletionChars is consulted, so '(', the
            // quotes, '*' and '.' always get the case chosen here, whatever that list holds.
            switch (ch)
            {
                case '(':
                    {
                        // Signature helper triggers this otherwise.
                        return CodeCompletionType.ParameterInfo;
                    }

                case '"': // Quotes
                case '\'': // Single quotes
                    {
                        // With brace completion off, quotes return None even when they are listed
                        // in CodeCompletionChars.
                        if ((this.Options & SyntaxOptions.EnableBraceCompletion) != 0)
                        {
                            return CodeCompletionType.CompleteBrace;
                        }

                        return CodeCompletionType.None;
                    }

                case '*':
                    {
                        return CodeCompletionType.FunctionDocumentationComment;
                    }

                case '.':
                    {
                        return CodeCompletionType.AfterCharacter;
                    }

                case ')':
                    // Closing brace handled by base class (depends on PairedTokens property).
                    break;
            }

            // Any other character listed in CodeCompletionChars, including ')', opens the member
            // list.
            if (Array.IndexOf(this.CodeCompletionChars, ch) >= 0)
            {
                return CodeCompletionType.AfterCharacter;
            }

            // Characters not handled above are decided by the base rules.
            return base.GetCompletionType(ch);
        }

        /// <inheritdoc/>
        public override void ResetCodeCompletionChars()
        {
            // The Reset and ShouldSerialize pairs below keep the TypeScript defaults as the values
            // that are not persisted.
            this.CodeCompletionChars = TypeScriptConsts.DefaultTypeScriptCodeCompletionChars.ToCharArray();
        }

        /// <inheritdoc/>
        public override void ResetAutoIndentChars()
        {
            this.AutoIndentChars = TypeScriptConsts.DefaultTypeScriptAutoIndentChars.ToCharArray();
        }

        /// <inheritdoc/>
        public override void ResetSmartFormatChars()
        {
            this.SmartFormatChars = TypeScriptConsts.DefaultTypeScriptSmartFormatChars.ToCharArray();
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeAutoIndentChars()
        {
            // The arrays are compared as strings, so the same characters in another order count as
            // a change and are persisted.
            return new string(this.AutoIndentChars) != TypeScriptConsts.DefaultTypeScriptAutoIndentChars;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeCodeCompletionChars()
        {
            return new string(this.CodeCompletionChars) != TypeScriptConsts.DefaultTypeScriptCodeCompletionChars;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeSmartFormatChars()
        {
            return new string(this.SmartFormatChars) != TypeScriptConsts.DefaultTypeScriptSmartFormatChars;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeOptions()
        {
            return this.Options != TypeScriptConsts.DefaultTypeScriptSyntaxOptions;
        }

        /// <summary>
        /// Determines whether the <see cref="ScriptKind"/> property should be persisted.
        /// </summary>
        /// <returns><c>True</c> if the property should be persisted; <c>false</c> otherwise.</returns>
        public virtual bool ShouldSerializeScriptKind()
        {
            return this.ScriptKind != ScriptKind.TS;
        }

        /// <inheritdoc/>
        public override void ResetOptions()
        {
            this.Options = TypeScriptConsts.DefaultTypeScriptSyntaxOptions;
        }

        /// <summary>
        /// Resets the <see cref="ScriptKind"/> property to its default value.
        /// </summary>
        public virtual void ResetScriptKind()
        {
            this.ScriptKind = ScriptKind.TS;
        }

        /// <inheritdoc/>
        public override void Update()
        {
            base.Update();

            // Tokens are refreshed from the possibly changed scheme after the base update.
            this.tokenizer?.UpdateTokens(this.Scheme);
        }

        /// <inheritdoc/>
        public override void Prepare(string fileName, IStringList? lines, ISyntaxTree? syntaxTree, bool useThread, PrepareReason reason = PrepareReason.Direct)
        {
            base.Prepare(fileName, lines, syntaxTree, useThread, reason);
            // Undo, redo and repeated actions replace text in bulk, so the service copy is marked
            // stale. Other reasons leave the flag as it is.
            if (reason == PrepareReason.Undo ||
                reason == PrepareReason.Redo ||
                reason == PrepareReason.RepeatAction ||
                reason == PrepareReason.RepeatReplace)
            {
                this.documentChanged = true;
            }
        }

        /// <inheritdoc/>
        public override void StartParsing(string? fileName, int first, int last)
        {
            base.StartParsing(fileName, first, last);
            // Tokenizes up to the last requested line when that part has not been parsed yet. Like
            // ParseSyntaxAsync, it hands the tokenizer the repository before parsing.
            if (this.tokenizer!.Initialized && !this.tokenizer.AlreadyParsed(last))
            {
                this.tokenizer!.Repository = this.Repository;
                this.tokenizer.EnsureParsed(this.Strings!, last);
            }
        }

        /// <summary>
        /// Reparses current document using Language Service Helper.
        /// Be sure to call <see cref="UpdateDocument()"/> if any text changes was done.
        /// </summary>
        /// <param name="first">First line to parse.</param>
        /// <param name="last">Last line to parse.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        public virtual async Task ParseSyntaxAsync(int first, int last, CancellationToken cancellationToken)
        {
            // The whole tokenizing pass runs on a worker thread. A token that is already cancelled
            // keeps the task from starting.
            await Task.Run(() =>
            {
                this.tokenizer!.Repository = this.Repository;
                this.tokenizer.Parse(this.Strings!, first, last);
            },
            cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Parses current document semantics using Language Service Helper.
        /// Run after <see cref="ParseSyntaxAsync"/>.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        public virtual async Task ParseSemanticAsync(CancellationToken cancellationToken)
        {
            // Without text there is nothing to analyze, and the caches keep their previous
            // contents.
            if (this.Strings == null)
            {
                return;
            }

            // TextResolver must be created after Parse.
            this.textResolver = new TextResolver(this.Strings);

            // The three computations run in parallel and share the resolver just created; each
            // fills its own cache under its own lock. Cancellation only stops tasks that have not
            // started, and WhenAll then throws an OperationCanceledException.
            await Task.WhenAll(
                Task.Run(() => this.DoGetSyntaxErrors(), cancellationToken),
                Task.Run(() => this.DoOutline(), cancellationToken),
                Task.Run(() => this.DoProcessGuideLines(), cancellationToken)
                ).ConfigureAwait(false);
        }

        /// <summary>
        /// Registers all assemblies defined by default TypeScript service.
        /// </summary>
        /// <param name="technologyEnvironment">A <see cref="TechnologyEnvironment"/> value.</param>
        public virtual void RegisterDefaultAssemblies(TechnologyEnvironment technologyEnvironment)
        {
            // Forwards to the project, so every parser sharing the same project instance sees the
            // registration.
            this.project.RegisterDefaultAssemblies(technologyEnvironment);
        }

        /// <summary>
        /// Reparses syntax asynchronously.
        /// Fires <see cref="IParserNotify.TextParsed"/> event.
        /// </summary>
        /// <param name="first">First line to parse.</param>
        /// <param name="last">Last line to parse.</param>
        protected async void ReparseTextAsync(int first, int last)
        {
            // The source is stored so that StopParsing can cancel this parse.
            this.parseTokenSource = new System.Threading.CancellationTokenSource();
            System.Threading.CancellationToken cancellationToken = this.parseTokenSource.Token;

            try
            {
                // A document must be refreshed only once.
                this.UpdateDocument(false);

                // Syntax is parsed first, so the editor can be notified of new tokens before the
                // semantic pass begins.
                await this.ParseSyntaxAsync(first, last, cancellationToken);

                if ((this.Options & SyntaxOptions.NotifyOnParse) != 0)
                {
                    this.Notify(new SyntaxParserEventArgs(false, true, 0, int.MaxValue));
                }

                await this.ParseSemanticAsync(cancellationToken);

                // A cancellation that did not throw still suppresses the final notification and
                // TextParsed.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if ((this.Options & SyntaxOptions.NotifyOnParse) != 0)
                {
                    this.Notify(new SyntaxParserEventArgs(true, true, 0, int.MaxValue));
                }

                // Raised only after both passes have completed for this request.
                this.OnTextParsed();
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Initializes an instance of <see cref="TypeScriptTokenizer"/> class used to parse current document.
        /// </summary>
        /// <returns>A <see cref="TypeScriptTokenizer"/> instance.</returns>
        /// <remarks>
        /// Override this method to return a derived <see cref="TypeScriptTokenizer"/> class.
        /// </remarks>
        protected virtual TypeScriptTokenizer CreateTokenizer()
        {
            return new TypeScriptTokenizer();
        }

        /// <inheritdoc/>
        protected override void InitLexer()
        {
            base.InitLexer();
            // The TypeScript styles are added on top of the base styles each time the lexer is
            // initialized.
            this.InitDefaultStyles();
        }

        /// <summary>
        /// Retrieves <c>true</c> if the position is a position of comment end;
        /// otherwise, <c>false</c>.
        /// </summary>
        /// <param name="text">Entire text.</param>
        /// <param name="comment">String representing comment sequence.</param>
        /// <param name="position">Position.</param>
        protected virtual bool IsCommentEndAt(string text, string comment, int position)
        {
            // Trailing whitespace after the sequence is ignored, but the caret must sit right
            // after its last character.
            string trimRightTest = text.TrimEnd();
            return position == trimRightTest.Length && trimRightTest.EndsWith(comment);
        }

        /// <summary>
        /// Checks if document template was generated at line and removes it.
        /// </summary>
        /// <param name="line">Line number.</param>
        /// <returns>True if comment was removed.</returns>
        protected bool RemoveDocumentCommentAt(int line)
        {
            // Out-of-range line numbers give false instead of throwing.
            if (this.Strings == null || line < 0 || line >= this.Strings.Count)
            {
                return false;
            }

            string text = this.Strings[line];
            if (text.Trim().StartsWith("/**"))
            {
                // Remove line.
                IStringList list = new StringList
                {
                    Text = this.Strings.Text,
                };
                list[line] = string.Empty;
                this.UpdateDocument(list.Text);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates underlying TypeScript language service document if <see cref="documentChanged"/>
        /// is <c>true</c>.
        /// </summary>
        /// <param name="update"><c>True</c> to update TypeScript document even if <see cref="documentChanged"/> is <c>false</c>.</param>
        protected void UpdateDocument(bool update = false)
        {
            lock (this.updateDocumentSync)
            {
                if (this.Strings == null)
                {
                    // Without text there is nothing to push, and documentChanged keeps its value.
                    return;
                }

                // A call made while this thread is already pushing returns at once. Without
                // update, an unchanged document is not pushed again.
                if (this.updateInProgress || (!update && !this.documentChanged))
                {
                    return;
                }

                this.updateInProgress = true;

                try
                {
                    this.UpdateDocument(this.Strings.Text);
                }
                finally
                {
                    // Reset in finally so that an exception from the service does not block later
                    // pushes.
                    this.updateInProgress = false;
                }
            }
        }

        /// <summary>
        /// Updates document using language service.
        /// </summary>
        /// <param name="text">Text.</param>
        protected void UpdateDocument(string text)
        {
            // Replaces the whole service document stored under the repository's file name.
            // documentChanged is cleared for any pushed text, including the temporary copy from
            // RemoveDocumentCommentAt.
            this.Repository.ReplaceDocument(this.Repository.FileName, text);
            this.documentChanged = false;
        }

        /// <summary>
        /// Returns <c>true</c> when has a document opened; otherwise, <c>false</c>.
        /// </summary>
        protected bool HasDocument()
        {
            // False when no repository exists yet, which is checked before the repository's file
            // name is read.
            return this.HasCompletionRepository && this.Repository.HasDocument(this.Repository.FileName!);
        }

        /// <summary>
        /// Synchronously reparses current document's syntax and semantic using Language Service Helper.
        /// Be sure to call <see cref="UpdateDocument()"/> if any text changes was done.
        /// </summary>
        /// <param name="withSemantic"><c>True</c> if semantic operations are also done.</param>
        /// <remarks>This method must be used with some care, since can cause long UI blocking.</remarks>
        protected void ReparseSyntax(bool withSemantic = true)
        {
            this.UpdateDocument(false);
            this.ParseSyntaxAsync(0, int.MaxValue, CancellationToken.None).Wait();
            if (withSemantic)
            {
                this.ParseSemanticAsync(CancellationToken.None).Wait();
            }

            if ((this.Options & SyntaxOptions.NotifyOnParse) != 0)
            {
                // Notifies once, after the requested passes, covering the whole document.
                this.Notify(new SyntaxParserEventArgs(true, withSemantic, 0, int.MaxValue));
            }
        }

        /// <summary>
        /// Returns a character at given position.
        /// </summary>
        /// <param name="x">X position.</param>
        /// <param name="y">Y position.</param>
        /// <returns>A character or 0 if nothing was found.</returns>
        protected char GetCurrentChar(int x, int y)
        {
            // '\0' is returned for any position outside the text, for example x 10 on a
            // 10-character line.
            if (this.Strings is not null && y >= 0 && y < this.Strings.Count)
            {
                string line = this.Strings[y];
                if (x >= 0 && x < line.Length)
                {
                    return line[x];
                }
            }

            return '\0';
        }

        /// <inheritdoc/>
        protected override void InitDefaultStyles()
        {
            base.InitDefaultStyles();

            this.AddStyle("Types", TypeScriptConsts.DefaultTypeForeColor);
            this.AddStyle("Warnings", TypeScriptConsts.DefaultWarningsForeColor);
            this.AddStyle("XmlParams", TypeScriptConsts.DefaultXmlParamsForeColor);
        }

        /// <summary>
        /// Converts a <see cref="DiagnosticCategory"/> to a <see cref="SyntaxErrorType"/>
        /// that can be used by <see cref="SyntaxError.ErrorType"/> property.
        /// </summary>
        /// <param name="category">A diagnostic category.</param>
        /// <returns>A corresponding error type.</returns>
        protected SyntaxErrorType GetErrorType(DiagnosticCategory category)
        {
            // Warning maps to Warning and Suggestion to Hint; every other category is reported as
            // an error.
            switch (category)
            {
                case DiagnosticCategory.Warning:
                    return SyntaxErrorType.Warning;
                case DiagnosticCategory.Suggestion:
                    return SyntaxErrorType.Hint;
                default:
                    return SyntaxErrorType.Error;
            }
        }

        /// <summary>
        /// Gets a text changes that may be applied to documents after refactoring.
        /// </summary>
        /// <param name="refactor">Code refactor.</param>
        /// <param name="allDocuments">If true, a list may include changes in all loaded documents;
        /// otherwise, only in current document.</param>
        /// <returns>A list containing the changes; or null if no changes available.</returns>
        protected IList<ITextUndo>? GetTextChangesForRefactor(ICodeRefactor refactor, bool allDocuments)
        {
            // Uses the same offset-to-point conversion as GetCodeFixes but returns one flat list
            // across files. Null means the service returned no edit info. An empty list means
            // every change fell in a file that TryFindResolver skipped.
            var editInfo = this.Repository.GetTextChangesForRefactor(refactor);
            if (editInfo is not null)
            {
                List<ITextUndo> result = new List<ITextUndo>();
                string canonicalPath = string.IsNullOrEmpty(this.FileName) ? string.Empty : new Uri(Path.GetFullPath(this.FileName!)).LocalPath;
                IDictionary<string, TextResolver> resolvers = new Dictionary<string, TextResolver>();
                foreach (var changes in editInfo.Changes)
                {
                    string fileName = changes.FileName;
                    // fileName comes back canonicalized and is stored in each undo record, so the
                    // editor can route the change to that file.
                    var textResolver = this.TryFindResolver(resolvers, canonicalPath, ref fileName, allDocuments);
                    if (textResolver != null)
                    {
                        foreach (var change in changes.TextChanges)
                        {
                            result.Add(new TextUndo()
                            {
                                StartPt = textResolver.TextToPoint(change.Span.Start),
                                EndPt = textResolver.TextToPoint(change.Span.End),
                                Text = change.NewText,
                                FileName = fileName,
                            });
                        }
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets all references found at position.
        /// </summary>
        /// <param name="position">Zero-based position wherein references are searched.</param>
        /// <param name="allDocuments"><c>True</c> to find references in all documents.</param>
        /// <returns>A <see cref="IRangeList"/> containing references; or <c>null</c>.</returns>
        protected virtual IRangeList? FindReferences(System.Drawing.Point position, bool allDocuments = false)
        {
            this.UpdateDocument(false);

            IRangeList result = new RangeList();
            // allDocuments chooses between references across the project and occurrences in the
            // current file. Both are converted with per-file resolvers.
            ReferenceEntry[] references = allDocuments ?
                this.Repository.GetReferencesAtPosition(position).ToArray() :
                this.Repository.GetOccurrencesAtPosition(position).ToArray();

            if (references != null && references.Any())
            {
                string? canonicalPath = string.IsNullOrEmpty(this.FileName) ?
                    string.Empty : new Uri(Path.GetFullPath(this.FileName!)).LocalPath;
                IDictionary<string, TextResolver> resolvers = new Dictionary<string, TextResolver>();
                foreach (var reference in references)
                {
                    string fileName = reference.FileName;
                    var textResolver = this.TryFindResolver(resolvers, canonicalPath, ref fileName, allDocuments);
                    if (textResolver != null)
                    {
                        System.Drawing.Point pt1 = textResolver.TextToPoint(reference.TextSpan.Start);
                        System.Drawing.Point pt2 = textResolver.TextToPoint(reference.TextSpan.End);

                        // Each range keeps the full text of its start line as a preview, or an
                        // empty string when that line is outside the resolver's text.
                        string source = (pt1.Y >= 0) && (pt1.Y < textResolver.Strings.Count) ?
                            textResolver.Strings[pt1.Y] : string.Empty;

                        FileRange range = new FileRange(pt1, pt2, fileName, source);
                        result.Add(range);
                    }
                }
            }

            // Always a list, possibly empty.
            return result;
        }

        /// <summary>
        /// Gets syntax errors in the text.
        /// </summary>
        /// <param name="errors">A List where all errors will be added.
        /// GetSyntaxErrors must be implemented in the derived class.
        /// </param>
        protected virtual void GetSyntaxErrorsInternal(IList<ISyntaxError> errors)
        {
            // Without a resolver from a semantic pass nothing is added, since diagnostic offsets
            // could not be turned into points.
            if (this.textResolver == null)
            {
                return;
            }

            var diagnostics = this.Repository.GetDiagnostics();

            foreach (var diagnostic in diagnostics)
            {
                // Codes listed in SuppressedDiagnostics are skipped. When no list is set, every
                // diagnostic is reported.
                if (this.suppressedDiagnosticsHashSet == null
                    || !this.suppressedDiagnosticsHashSet.Contains(diagnostic.Code))
                {
                    // A missing start offset is treated as offset 0, the start of the file.
                    var pt1 = this.textResolver.TextToPoint(diagnostic.Start ?? 0);
                    SyntaxError error = new SyntaxError(pt1, string.Empty, diagnostic.Message);
                    // The range ends on the start line, Length columns to the right; for example,
                    // a start at column 4 with length 6 ends at column 10.
                    error.Range.EndPoint = new System.Drawing.Point(
                        pt1.X + diagnostic.Length ?? 0, pt1.Y);
                    // The numeric code is kept as text, so it can be matched against
                    // SuppressedDiagnostics values.
                    error.ErrorCode = diagnostic.Code.ToString();
                    error.ErrorType = this.GetErrorType(diagnostic.Category);
                    errors.Add(error);
                }
            }
        }

        /// <summary>
        /// Outlines current file. Outline() must be implemented
        /// in the derived class. This method must be called in the
        /// derived class.
        /// </summary>
        /// <param name="ranges">Ranges to fill.</param>
        protected virtual void OutlineInternal(System.Collections.Generic.IList<IRange> ranges)
        {
            if (this.textResolver == null)
            {
                return;
            }

            // Every outlining span becomes an OutlineRange at level 1 that carries the service's
            // display name.
            var nodes = this.Repository.GetOutliningSpans();

            foreach (var node in nodes)
            {
                ranges.Add(new OutlineRange(this.textResolver.TextToPoint(node.Span.Start),
                    this.textResolver.TextToPoint(node.Span.End),
                    1,
                    node.DisplayName));
            }
        }

        /// <summary>
        /// Fills structure guide lines provided by the language service.
        /// </summary>
        /// <param name="guideLines">Ranges to fill.</param>
        protected virtual void ProcessGuideLinesInternal(System.Collections.Generic.IList<IRange> guideLines)
        {
            // A null node list from the service leaves guideLines as it was.
            var nodes = this.Repository.GetStructureGuideNode();
            if (nodes is null)
            {
                return;
            }

            this.ProcessGuideLines(guideLines, nodes);
        }

        /// <summary>
        /// Fills range list from TypeScript nodes storing guide lines handled by language service.
        /// </summary>
        /// <param name="ranges">Ranges to fill.</param>
        /// <param name="nodes">Nodes processed by TypeScript service.</param>
        protected virtual void ProcessGuideLines(IList<IRange>? ranges, IList<NodeData>? nodes)
        {
            if (nodes == null)
            {
                return;
            }

            // Nodes are only offsets, so without the resolver of a semantic pass they cannot be
            // placed.
            if (this.textResolver == null)
            {
                return;
            }

            foreach (NodeData item in nodes)
            {
                Range range = new Range(
                    this.textResolver.TextToPoint(item.Start),
                    this.textResolver.TextToPoint(item.End));
                ranges.Add(range);
            }
        }

        private void DoGetSyntaxErrors()
        {
            // Runs on a worker task from ParseSemanticAsync. The lock is held for the whole
            // computation, so GetSyntaxErrors waits rather than reading a half-filled list.
            lock (this.cachedErrorsSync)
            {
                if ((this.Options & SyntaxOptions.ReportErrors) != 0)
                {
                    // A new list is made for each pass, so the previous result is never cleared in
                    // place.
                    this.cachedErrors = new SyntaxErrors();
                    this.GetSyntaxErrorsInternal(this.cachedErrors);
                }
                else
                {
                    // With ReportErrors off the cache is dropped, and GetSyntaxErrors then falls
                    // back to computing errors directly.
                    this.cachedErrors = null;
                }
            }
        }

        private void DoOutline()
        {
            // Same pattern as DoGetSyntaxErrors: while the lock is held, the cache is rebuilt when
            // CodeOutlining is on and dropped otherwise.
            lock (this.cachedOutlineRangesSync)
            {
                if ((this.Options & SyntaxOptions.CodeOutlining) != 0)
                {
                    this.cachedOutlineRanges = new List<IRange>();
                    this.OutlineInternal(this.cachedOutlineRanges);
                }
                else
                {
                    this.cachedOutlineRanges = null;
                }
            }
        }

        private void DoProcessGuideLines()
        {
            // Guide lines are rebuilt under their lock when StructureGuideLines is on and dropped
            // otherwise, which makes GetStructureGuideLines return 0.
            lock (this.cachedGuideLinesSync)
            {
                if ((this.Options & SyntaxOptions.StructureGuideLines) != 0)
                {
                    this.cachedGuideLines = new RangeList();
                    this.ProcessGuideLinesInternal(this.cachedGuideLines);
                }
                else
                {
                    this.cachedGuideLines = null;
                }
            }
        }

        /// <summary>
        /// Walks left from the character before the caret over letters, digits and underscores, and
        /// returns the column of the first one. Example: text "foo.ba" with the caret at 6 scans
        /// 'a' and 'b', stops at '.' (index 3) and returns column 4. With no identifier character
        /// there, the caret position is returned.
        /// </summary>
        private System.Drawing.Point CalculateListMembersPosition(
            System.Drawing.Point position,
            string text)
        {
            if (text.Length == 0)
            {
                return position;
            }

            bool up = false;
            // Clamping keeps the index inside the text when the caret is past the end. With the
            // caret at column 0, the character under the caret is tested instead.
            int pos = MathUtilities.Clamp(position.X - 1, 0, text.Length - 1);
            for (; pos >= 0; pos--)
            {
                if (!char.IsLetterOrDigit(text[pos]) && text[pos] != '_')
                {
                    break;
                }

                up = true;
            }

            if (!up)
            {
                return position;
            }

            return new System.Drawing.Point(pos + 1, position.Y);
        }

        /// <summary>
        /// Walks right from the caret over identifier characters and returns the column after the
        /// last one. Example: "foo.bar()" with the caret at 5 scans 'a' and 'r', stops at '('
        /// (index 7) and returns column 7.
        /// </summary>
        private System.Drawing.Point CalculateListMembersEndPosition(
            System.Drawing.Point position,
            string text)
        {
            if (text.Length == 0)
            {
                return position;
            }

            int pos = MathUtilities.Clamp(position.X, 0, text.Length - 1);
            bool down = false;
            for (; pos < text.Length; pos++)
            {
                if (!char.IsLetterOrDigit(text[pos]) && text[pos] != '_')
                {
                    break;
                }

                down = true;
            }

            if (!down)
            {
                return position;
            }

            // Math.Max keeps the end from falling before a caret beyond the text. For example, on
            // "abc" with the caret at 12, the scan ends at 3 and 12 is returned.
            return new System.Drawing.Point(Math.Max(pos, position.X), position.Y);
        }

        private DefinitionInfo? TryFindDeclaration(System.Drawing.Point position)
        {
            // Pending edits are pushed first so the definitions match the current text. A null
            // result from the service gives null here.
            this.UpdateDocument(false);
            var definitions = this.Repository.FindDeclarations(position);
            return definitions?.FirstOrDefault();
        }

        /// <summary>
        /// Canonicalizes path in place and decides whether that file may be used. It then returns a
        /// resolver for the file's text: the editor's own lines for the current document, otherwise
        /// the service's copy or, failing that, the file on disk. Resolvers are cached in the
        /// optional dictionary by canonical path.
        /// </summary>
        private TextResolver? TryFindResolver(IDictionary<string, TextResolver>? resolvers, string? canonicalPath, ref string path, bool allDocuments)
        {
            // Add implicit relative path when absent
            string normal = PathUtilities.NormalizePathSeparators(path);
            // On Windows a path rooted at the separator (no drive) is made relative to the working
            // directory: "\src\a.ts" becomes ".\src\a.ts" before it is expanded to a full path. Elsewhere
            // such a path is already absolute.
            if (normal != string.Empty && normal[0] == Path.DirectorySeparatorChar && Path.DirectorySeparatorChar == '\\')
            {
                normal = "." + normal;
            }

            // Full path then Uri.LocalPath gives the same form as this document's canonical path.
            // The comparison ignores case.
            path = new Uri(Path.GetFullPath(normal)).LocalPath;
            bool canonical = path.Equals(canonicalPath, StringComparison.OrdinalIgnoreCase);

            // Other documents are accepted only when allDocuments is true.
            if (!(allDocuments || canonical))
            {
                return null;
            }

            // A different file whose canonical path came out empty is rejected.
            if (!canonical && string.IsNullOrEmpty(path))
            {
                return null;
            }

            TextResolver? resolver = null;
            // A cached resolver avoids reading the text again. With null resolvers, a new resolver
            // is built on every call.
            if ((resolvers == null) || !resolvers.TryGetValue(path, out resolver))
            {
                if (canonical)
                {
                    // The current document uses the live editor lines rather than the service
                    // copy.
                    resolver = new TextResolver(this.Strings!);
                }
                else
                {
                    // The service's copy of another file is preferred over reading it from disk.
                    string? text = this.Repository.GetDocumentText(path);
                    if (text == null)
                    {
                        // For None types (i.e. Html) such document text can not be
                        // found by the language service, but we still can retrieve another way.
                        if (File.Exists(path))
                        {
                            text = File.ReadAllText(path);
                        }
                    }

                    if (text != null)
                    {
                        resolver = new TextResolver(text);
                    }
                }

                // Files whose text could not be found are not cached, so each later change in such
                // a file looks it up again and is skipped again.
                if ((resolvers != null) && (resolver != null))
                {
                    resolvers[path] = resolver;
                }
            }

            return resolver;
        }
    }
}

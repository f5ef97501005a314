/*
 * Turns Language Server Protocol responses into the editor's code completion providers.
 * CodeCompletionAsync reads the current document once and, based on the completion type, hands it
 * to one of three private request methods: signature help, completion, or hover. Each method sends
 * its request through the document's client and ignores request and cancellation exceptions. When
 * a usable result arrives, it builds a ParameterInfo, LspListMembers or QuickInfo provider and
 * stores it on the event args. Server text arrives as plain strings, marked strings or markup
 * content, and the GetMarkupHtml overloads turn all of it into HTML, either by escaping it or
 * through Markdig. Virtual hooks let subclasses filter, name and format items.
 */
using System;
using System.Collections.Generic;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Lsp.Detail;
using OmniSharp.Extensions.JsonRpc.Server;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Point = System.Drawing.Point;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;
using System.Threading.Tasks;
using System.Threading;
using Markdig;
using System.Linq;
using Veldevik.Common;
using System.Reflection;
using ParameterInfo = Veldevik.Syntax.CodeCompletion.ParameterInfo;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Strongly typed repository that manages the Language Services Protocol.
    /// </summary>
    public class LspRepository : CodeCompletionRepository, ILspDocumentProvider
    {
        /// <summary>
        /// Image strip for normal resolution, filled by LoadImages. It keeps its default null when
        /// LoadImagesFunc is null, and the Images override then returns that null.
        /// </summary>
        private IDisposable internalImages;

        /// <summary>
        /// High DPI counterpart of internalImages, loaded from a separate resource and left null
        /// under the same condition.
        /// </summary>
        private IDisposable internalImagesHighDpi;

        /// <summary>
        /// Initializes a new instance of the <see cref="LspRepository"/> class.
        /// </summary>
        /// <param name="caseSensitive">If sets to <c>true</c> repository is case sensitive.</param>
        /// <param name="documentProvider">The document provider.</param>
        /// <param name="syntaxTree">The syntax tree.</param>
        public LspRepository(
            bool caseSensitive,
            ILspDocumentProvider documentProvider,
            ISyntaxTree? syntaxTree = null)
            : base(caseSensitive, syntaxTree)
        {
            // LoadImages does not read DocumentProvider, so running it before the assignment is
            // harmless here. An override that touched Document at this point would meet a provider
            // that is still unset.
            LoadImages();
            // The provider is consulted on every read of Document, so the document can change
            // between calls without this repository being rebuilt.
            DocumentProvider = documentProvider;
        }

        /// <inheritdoc/>
        public override IDisposable Images => internalImages;

        /// <inheritdoc/>
        public override IDisposable ImagesHighDpi => internalImagesHighDpi;

        /// <summary>
        /// Gets the Document.
        /// </summary>
        public LspDocument? Document => DocumentProvider.Document;

        /// <summary>
        /// Gets the document provider.
        /// </summary>>
        protected ILspDocumentProvider DocumentProvider { get; }

        /// <summary>
        /// Fills the members.
        /// </summary>
        /// <param name="completionItems">Imported completion items.</param>
        /// <param name="members">CodeCompletionListMembers on which method operates.</param>
        /// <param name="selectedIndex">On exit contains selectedIndex.</param>
        public virtual void FillMembers(
            CompletionItem[] completionItems,
            IListMembers members,
            out int selectedIndex)
        {
            // members must also implement ICodeCompletionProvider; otherwise this cast throws
            // InvalidCastException before any item is added.
            var provider = (ICodeCompletionProvider)members;
            provider.Images = ScaledImages;

            // Only the first preselected item is remembered, and -1 remains when none is
            // preselected. For example, Preselect values [false, true, true] give 1. The index
            // counts positions in completionItems, which matches list positions only when members
            // starts empty, as it does in ListMembersAsync.
            selectedIndex = -1;
            for (int i = 0; i < completionItems.Length; i++)
            {
                CompletionItem item = completionItems[i];
                var m = CreateLspListMember(members, item);
                members.Add(m);

                if (selectedIndex < 0 && m.Selected)
                    selectedIndex = i;
            }
        }

        /// <summary>
        /// Generates the completion asynchronous.
        /// </summary>
        /// <param name="position">Position of the code completion (code insight) data retrieval.</param>
        /// <param name="e">Event args.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task.</returns>
        public virtual async Task CodeCompletionAsync(
            Point position,
            CodeCompletionArgs e,
            CancellationToken cancellationToken)
        {
            // Unknown exits before the document is even looked up. Any other type not named in the
            // switch below also ends without setting a provider.
            if (e.CompletionType == CodeCompletionType.Unknown)
                return;

            // The document is read once and passed to the request method, so the whole request
            // works on the same instance even if the provider changes meanwhile.
            var document = Document;
            if (document == null)
                return;

            switch (e.CompletionType)
            {
                case CodeCompletionType.ParameterInfo:
                case CodeCompletionType.OverloadSwitch:
                    await ParameterInfoAsync(position, e, document, cancellationToken);
                    break;
                case CodeCompletionType.ListMembers:
                case CodeCompletionType.StatementCompletion:
                    await ListMembersAsync(position, e, document, cancellationToken);
                    break;
                case CodeCompletionType.QuickInfo:
                    await QuickInfoAsync(position, e, document, cancellationToken);
                    break;
            }
        }

        /// <inheritdoc/>
        protected override void LoadImages()
        {
            // Without a loader function no image is loaded, and both image fields keep their
            // defaults.
            if (LoadImagesFunc == null)
                return;

            Assembly assembly = typeof(LspRepository).Assembly;
            // Each resource name is a fixed assembly prefix plus ImagesResourceNameSuffix plus
            // ".png". Both strips are read from the assembly that defines this class.
            internalImages = LoadImagesFunc(assembly, "Veldevik.Syntax.Parsers.Lsp.Images.LspImagesAlpha" + ImagesResourceNameSuffix + ".png");
            internalImagesHighDpi = LoadImagesFunc(assembly, "Veldevik.Syntax.Parsers.Lsp.Images.LspImagesAlphaHighDpi" + ImagesResourceNameSuffix + ".png");
        }

        /// <summary>
        /// Creates the LSP list member.
        /// </summary>
        /// <param name="members">The members.</param>
        /// <param name="r">The item.</param>
        /// <returns>New instance of <see cref="LspListMember"/>.</returns>
        protected virtual LspListMember CreateLspListMember(IListMembers members, CompletionItem r)
        {
            var member = new LspListMember(members, r.Kind);
            member.Name = GetListMemberName(r);
            // LSP completion kinds are numbered from 1, with Text as 1, so Text maps to image 0
            // and Method (2) maps to image 1. A kind left at 0 would give -1.
            member.ImageIndex = (int)r.Kind - 1;
            member.InsertText = GetListMemberInsertText(r);
            member.Selected = r.Preselect;
            // Missing documentation becomes an empty string. Present documentation can still yield
            // null from GetMarkupHtml when its content is empty or of an unrecognised kind.
            member.Description = r.Documentation != null ? GetMarkupHtml(r.Documentation) : string.Empty;

            return member;
        }

        /// <summary>
        /// Determines whether the given completion item is included in list members.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> is item is included in list members; otherwise <c>false</c>.</returns>
        protected virtual bool IsCompletionItemIncludedInListMembers(CompletionItem value)
        {
            // Filter hook that ListMembersAsync applies before sorting. The base implementation
            // keeps every item.
            return true;
        }

        /// <summary>
        /// Gets name of the given list member.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Member name.</returns>
        protected virtual string GetListMemberName(CompletionItem value)
        {
            return value.Label;
        }

        /// <summary>
        /// Gets insert text of the given <paramref name="item"/>.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>String to be inserted.</returns>
        protected virtual string? GetListMemberInsertText(CompletionItem item)
        {
            // Priority order: an explicit InsertText, then the NewText of the item's edit, then
            // null when the item has neither.
            if (item.InsertText != null)
                return item.InsertText;

            TextEditOrInsertReplaceEdit? textEdit = item.TextEdit;

            if (textEdit is null)
                return null;

            // The edit union is expected to hold exactly one of its two forms. If the matching
            // value is null, or neither flag is set, InvalidOperationException is thrown.
            if (textEdit.IsInsertReplaceEdit)
            {
                return (textEdit.InsertReplaceEdit ??
                    throw new InvalidOperationException()).NewText;
            }
            else
            if (textEdit.IsTextEdit)
            {
                return (textEdit.TextEdit ??
                    throw new InvalidOperationException()).NewText;
            }
            else
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Fills the parameter information.
        /// </summary>
        /// <param name="signatureHelp">The signature help.</param>
        /// <param name="members">The members.</param>
        protected virtual void FillParameterInfo(SignatureHelp signatureHelp, IListMembers members)
        {
            // Signatures are copied to an array so that the loop index i can serve as the
            // selection index.
            SignatureInformation[] signatures = signatureHelp.Signatures.ToArray();
            // A missing ActiveSignature becomes -1, which allows the fallback choice inside the
            // loop.
            int activeSignatureIndex = signatureHelp.ActiveSignature ?? -1;
            bool isHtmlFormatting = members.UseHtmlFormatting;

            for (int i = 0; i < signatures.Length; i++)
            {
                SignatureInformation sig = signatures[i];

                var member = new LspListMember(members);
                member.Name = GetSignatureName(sig);
                member.Parameters = new ParameterMembers();

                // Only parameters whose label is a plain string are kept; offset-style labels are
                // skipped. This filter is what keeps GetSignatureParameterName from reaching its
                // throw.
                IEnumerable<ParameterInformation> parameters = sig.Parameters?.Where(x => x.Label.IsLabel) ??
                    Enumerable.Empty<ParameterInformation>();
                foreach (ParameterInformation parameter in parameters)
                {
                    // The label serves as both the name and the displayed text of the parameter.
                    IParameterMember m = member.Parameters.AddParameterMember();
                    m.Name = GetSignatureParameterName(parameter);
                    m.Text = GetSignatureParameterName(parameter);
                    m.Description = GetSignatureParameterDescription(parameter);
                }

                // Fallback used when the server gave no active signature: the first signature
                // whose kept-parameter count equals the total number of signatures. With 3
                // signatures holding 1, 3 and 3 parameters, index 1 is chosen. The Where query is
                // enumerated again here.
                if (activeSignatureIndex < 0 && parameters.Count() == signatures.Length)
                    activeSignatureIndex = i;

                member.Description = GetSignatureDescription(sig);
                // The server reports one active parameter, so every signature receives the same
                // index, with -1 when it is absent.
                member.CurrentParamIndex = signatureHelp.ActiveParameter ?? -1;

                members.Add(member);
            }

            // When no signature was picked, SelIndex keeps whatever value the provider already
            // had.
            if (activeSignatureIndex >= 0)
                members.SelIndex = activeSignatureIndex;
        }

        /// <summary>
        /// Gets the signature description.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The string with signature description.</returns>
        protected virtual string? GetSignatureDescription(SignatureInformation value)
        {
            // Without documentation the signature has no description (null, not an empty string).
            StringOrMarkupContent? content = value.Documentation;
            if (content == null)
                return null;
            return GetMarkupHtml(content);
        }

        /// <summary>
        /// Gets the signature parameter description.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>String with description.</returns>
        protected virtual string? GetSignatureParameterDescription(ParameterInformation value)
        {
            // Same rule as for signatures: no documentation gives a null parameter description.
            StringOrMarkupContent? content = value.Documentation;
            if (content == null)
                return null;
            return GetMarkupHtml(content);
        }

        /// <summary>
        /// Gets the signature parameter name.
        /// </summary>
        /// <param name="value">The parameter value.</param>
        /// <returns>String with parameter name.</returns>
        protected virtual string GetSignatureParameterName(ParameterInformation value)
        {
            // Offset-style labels are not supported, so this throws. FillParameterInfo filters
            // those labels out before calling this.
            if (!value.Label.IsLabel)
            {
                throw new NotImplementedException();
            }

            return value.Label.Label;
        }

        /// <summary>
        /// Gets the signature name.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The string with signature name.</returns>
        protected virtual string GetSignatureName(SignatureInformation value)
        {
            return value.Label;
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the hover image index.
        /// </summary>
        /// <param name="hoverText">The hover text.</param>
        /// <returns>Image index.</returns>
        protected virtual int GetHoverImageIndex(string hoverText)
        {
            // The kind is guessed from the leading word of the hover text. The first matching
            // prefix wins, and unmatched text falls back to Text. Some words share a kind:
            // destructor maps to Constructor, param to Field, and macro to Variable.
            CompletionItemKind kind = CompletionItemKind.Text; // default

            // QuickInfoAsync passes the already converted HTML here. Escaped plain text such as
            // "class Foo" still matches Class, whereas Markdig output starts with a tag like "<p>"
            // and falls back to Text.
            if (hoverText.StartsWith("class"))
                kind = CompletionItemKind.Class;
            else if (hoverText.StartsWith("field"))
                kind = CompletionItemKind.Field;
            else if (hoverText.StartsWith("constructor"))
                kind = CompletionItemKind.Constructor;
            else if (hoverText.StartsWith("destructor"))
                kind = CompletionItemKind.Constructor;
            else if (hoverText.StartsWith("function operator"))
                kind = CompletionItemKind.Operator;
            else if (hoverText.StartsWith("param"))
                kind = CompletionItemKind.Field;
            else if (hoverText.StartsWith("struct"))
                kind = CompletionItemKind.Struct;
            else if (hoverText.StartsWith("variable"))
                kind = CompletionItemKind.Variable;
            else if (hoverText.StartsWith("macro"))
                kind = CompletionItemKind.Variable;
            else if (hoverText.StartsWith("instance-method"))
            {
                kind = CompletionItemKind.Method;
            }

            // Uses the same kind-minus-one mapping as completion items, so Text gives image 0.
            return (int)kind - 1;
        }

        /// <summary>
        /// Gets the hover HTML.
        /// </summary>
        /// <param name="hover">The hover.</param>
        /// <returns>HTML string.</returns>
        protected virtual string? GetHoverHtml(Hover hover)
        {
            // Hover contents use the marked-strings-or-markup union and are handled by the
            // matching overload.
            return GetMarkupHtml(hover.Contents);
        }

        /// <summary>
        /// Gets the markup HTML.
        /// </summary>
        /// <param name="contents">The contents.</param>
        /// <returns>HTML string.</returns>
        protected virtual string? GetMarkupHtml(MarkedStringsOrMarkupContent contents)
        {
            // Marked strings are checked before markup content. Null contents, or a union holding
            // neither form, give null.
            if (contents != null && contents.HasMarkedStrings)
            {
                if (contents?.MarkedStrings is not null)
                    return GetMarkupHtml(contents.MarkedStrings);
            }

            if (contents != null && contents.HasMarkupContent)
            {
                if (contents?.MarkupContent is not null)
                    return GetMarkupHtml(contents.MarkupContent);
            }

            return null;
        }

        /// <summary>
        /// Gets the markup HTML.
        /// </summary>
        /// <param name="contents">The contents.</param>
        /// <returns>HTML string.</returns>
        protected virtual string? GetMarkupHtml(StringOrMarkupContent contents)
        {
            // A plain string is checked before markup content. Null contents give null.
            if (contents != null && contents.HasString)
            {
                if (contents?.String is not null)
                    return GetMarkupHtml(contents.String);
            }

            if (contents != null && contents.HasMarkupContent)
            {
                if (contents?.MarkupContent is not null)
                    return GetMarkupHtml(contents.MarkupContent);
            }

            return null;
        }

        /// <summary>
        /// Gets the markup HTML.
        /// </summary>
        /// <param name="string">The string.</param>
        /// <returns>HTML string.</returns>
        protected virtual string GetMarkupHtml(string @string)
        {
            // A bare string is always treated as plain text and escaped, never rendered as
            // Markdown.
            return PlainTextToHtml(@string);
        }

        /// <summary>
        /// Gets the markup HTML.
        /// </summary>
        /// <param name="strings">The strings.</param>
        /// <returns>HTML string.</returns>
        protected virtual string? GetMarkupHtml(Container<MarkedString> strings)
        {
            // The result is null when the container is empty or every value is null or empty.
            // Otherwise only the values are used, with any language tag ignored. For example,
            // ["int x", "doc"] becomes "int x<br/>doc".
            if (!strings.Any() || strings.All(x => string.IsNullOrEmpty(x.Value)))
                return null;
            return PlainTextToHtml(GetMarkedStringsText(strings));
        }

        /// <summary>
        /// Gets the markup HTML.
        /// </summary>
        /// <param name="markupContent">The markup content.</param>
        /// <returns>HTML string.</returns>
        protected virtual string? GetMarkupHtml(MarkupContent markupContent)
        {
            // Only PlainText and Markdown are recognised; any other kind gives null. In both
            // recognised cases a null Value also gives null.
            switch (markupContent.Kind)
            {
                case MarkupKind.PlainText:
                    if (markupContent.Value == null)
                        return null;
                    return PlainTextToHtml(markupContent.Value);
                case MarkupKind.Markdown:
                    if (markupContent.Value == null)
                        return null;
                    return MarkdownToHtml(markupContent.Value);
            }

            return null;
        }

        /// <summary>
        /// Gets the marked strings text.
        /// </summary>
        /// <param name="strings">The strings.</param>
        /// <returns>String with text.</returns>
        protected virtual string GetMarkedStringsText(Container<MarkedString> strings)
        {
            // Values are joined with "\n", which PlainTextToHtml later turns into "<br/>".
            return string.Join("\n", strings.Select(x => x.Value).ToArray());
        }

        /// <summary>
        /// Plains the text to HTML.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The HTML formatted string.</returns>
        protected virtual string? PlainTextToHtml(string? text)
        {
            // '&' must be replaced first, or the entities added by the later replacements would be
            // escaped twice. For example, "a<b" becomes "a&amp;lt;b" if the order is reversed.
            return text?.Replace("&", "&amp;")
               .Replace("<", "&lt;")
               .Replace(">", "&gt;")
               .Replace("\"", "&quot;")
               .Replace("\n", "<br/>");
        }

        /// <summary>
        /// Markdowns to HTML.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The HTML formatted string.</returns>
        protected virtual string MarkdownToHtml(string text)
        {
            // Markdig's default pipeline renders the text; no extra escaping is applied before or
            // after it.
            return Markdown.ToHtml(text);
        }

        /// <summary>
        /// Gets the list members text edit.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>Text edit object.</returns>
        protected virtual TextEditOrInsertReplaceEdit? GetListMembersTextEdit(CompletionItem item)
        {
            // Hook for the server-supplied edit. ListMembersAsync calls it only for the first item
            // in sorted order and falls back to a computed range when it returns null.
            return item.TextEdit;
        }

        /// <summary>
        /// Requests signature help at the caret. The editor Point maps to the LSP position with Y
        /// as the line and X as the character.
        /// </summary>
        private async Task ParameterInfoAsync(
            Point position,
            CodeCompletionArgs e,
            LspDocument document,
            CancellationToken cancellationToken)
        {
            SignatureHelp? signatureHelp = null;

            // Requests are sent only when the client exposes a text document channel; otherwise no
            // result is produced.
            if (document?.Client?.TextDocument != null)
            {
                try
                {
                    signatureHelp = await document.Client.TextDocument.RequestSignatureHelp(
                         new SignatureHelpParams
                         {
                             TextDocument = document.FileName,
                             Position =
                                new OmniSharp.Extensions.LanguageServer.Protocol.Models.Position(position.Y, position.X),
                         },
                        cancellationToken);
                }
                catch (RequestException)
                {
                    // A server error is treated like an empty answer, so the event args are left
                    // untouched.
                    signatureHelp = null;
                }
                catch (OperationCanceledException)
                {
                    // ignore and do not process results.
                    signatureHelp = null;
                }
            }

            // Only a non-empty signature list produces a provider, and it is shown as a tooltip
            // rather than a list.
            if (signatureHelp != null && signatureHelp.Signatures.Any())
            {
                var members = new ParameterInfo();
                FillParameterInfo(signatureHelp, members);
                e.Provider = members;
                e.ToolTip = true;
            }
        }

        /// <summary>
        /// Computes the span of the identifier around the caret for use when the server sends no
        /// edit. Letters, digits and '_' count as token characters.
        /// </summary>
        private TextEditOrInsertReplaceEdit? CalculateListMembersTextEdit(Point position, LspDocument? document)
        {
            if (document == null)
                return null;

            // position.Y must be a valid line index within document.Strings.
            string lineText = document.Strings[position.Y];

            // An empty line yields no range, so the caller leaves the start and end positions
            // unchanged.
            if (lineText.Length == 0)
                return null;

            // Find the start of the currently typed token
            bool tokenFound = false;
            // The clamp keeps the scan inside the line when the caret sits past its end. With
            // "foo.barBaz(" and X=7, the scan walks left from 'r' and stops at '.', giving start
            // 4.
            int leftIndex = MathUtilities.Clamp(position.X - 1, 0, lineText.Length - 1);
            for (; leftIndex >= 0; leftIndex--)
            {
                if (!char.IsLetterOrDigit(lineText[leftIndex]) && lineText[leftIndex] != '_')
                    break;

                tokenFound = true;
            }

            Point listPosStart = tokenFound ?
                new Point(leftIndex + 1, position.Y) : position;

            // Find the end of the currently typed token
            tokenFound = false;
            // Continuing the example, the scan starts at 'B' (index 7) and stops at '(' (index
            // 10), so the range covers "barBaz".
            int rightIndex = MathUtilities.Clamp(position.X, 0, lineText.Length - 1);
            for (; rightIndex < lineText.Length; rightIndex++)
            {
                if (!char.IsLetterOrDigit(lineText[rightIndex]) && lineText[rightIndex] != '_')
                    break;

                tokenFound = true;
            }

            Point listPosEnd = tokenFound ?
                new Point(Math.Max(rightIndex, position.X), position.Y) : position;

            // Only the Range is filled in; NewText is left unset because the caller uses nothing
            // but the range's endpoints.
            return new TextEdit()
            {
                Range = new Range(
                    listPosStart.PointToLspPosition(),
                    listPosEnd.PointToLspPosition()),
            };
        }

        /// <summary>
        /// Requests completion items at the caret, fills a fresh LspListMembers with them, and
        /// fixes the span the selection will replace.
        /// </summary>
        private async Task ListMembersAsync(
            Point position,
            CodeCompletionArgs e,
            LspDocument document,
            CancellationToken cancellationToken)
        {
            CompletionItem[]? completionItems = null;

            if (document?.Client?.TextDocument != null)
            {
                try
                {
                    CompletionList? completions = await document.Client.TextDocument.RequestCompletion(
                        new CompletionParams
                        {
                            TextDocument = document.FileName,
                            Position = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Position(position.Y, position.X),
                        },
                        cancellationToken);

                    // Items are filtered through the hook, then sorted by SortText with the
                    // default string comparer. A null completion list leaves completionItems null.
                    completionItems = completions
                        ?.Where(IsCompletionItemIncludedInListMembers)
                        .OrderBy(x => x.SortText)
                        .ToArray();
                }
                catch (RequestException)
                {
                    // ignore
                }
                catch (OperationCanceledException)
                {
                    // ignore
                }
            }

            // With no items, nothing is assigned to the event args.
            if (completionItems is null || completionItems.Length == 0)
                    return;

            var members = new LspListMembers();

            FillMembers(completionItems, members, out int selectedIndex);
            // This is the same image set that FillMembers already assigned through the provider
            // interface.
            members.Images = ScaledImages;

            e.Provider = members;
            e.ToolTip = false;

            // The index refers to the sorted order, because FillMembers added the items in that
            // order. It is -1 when no item is preselected.
            members.SelIndex = selectedIndex;
            // Records the key that triggered the completion.
            members.InvokeChar = e.KeyChar;

            // The first sorted item's edit takes precedence. The token scan is used only when that
            // item carries no edit.
            TextEdit? textEdit =
                (GetListMembersTextEdit(completionItems[0]) ??
                    CalculateListMembersTextEdit(position, document))
                        ?.TextEdit;

            if (textEdit != null)
            {
                // The range is converted back to editor Points so the editor knows which text the
                // chosen entry covers.
                e.StartPosition = textEdit.Range.Start.LspPositionToPoint();
                e.EndPosition = textEdit.Range.End.LspPositionToPoint();
            }

            e.Provider = members;
        }

        private async Task QuickInfoAsync(
            Point position,
            CodeCompletionArgs e,
            LspDocument document,
            CancellationToken cancellationToken)
        {
            // HoverProvider can be a boolean or an options object. The request is skipped when it
            // is absent, or when it is false and carries no options.
            if (document.Client?.ServerSettings?.Capabilities?.HoverProvider == null ||
                (!document.Client.ServerSettings.Capabilities.HoverProvider.Bool &&
                !document.Client.ServerSettings.Capabilities.HoverProvider.IsValue))
            {
                return;
            }

            Hover? hover = null;

            if (document?.Client?.TextDocument != null)
            {
                try
                {
                    // Here the file path is turned into a file URI explicitly before being sent.
                    hover = await document.Client.TextDocument.RequestHover(
                        new HoverParams
                        {
                            TextDocument = DocumentUri.FromFileSystemPath(document.FileName),
                            Position = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Position(
                                position.Y,
                                position.X),
                        },
                        cancellationToken);
                }
                catch (RequestException)
                {
                    hover = null;
                }
                catch (OperationCanceledException)
                {
                    // ignore and do not process results.
                    hover = null;
                }
            }

            // A failed or cancelled request, or an empty reply, ends here without setting a
            // provider.
            if (hover == null)
                return;

            string? html = GetHoverHtml(hover);

            if (html == null)
                return;

            // The image index is derived from the HTML text itself, so its first word decides the
            // icon.
            var info = new QuickInfo(GetHoverImageIndex(html));
            info.Images = ScaledImages;
            info.Text = html;

            e.Provider = info;
            e.ToolTip = true;
        }
    }
}

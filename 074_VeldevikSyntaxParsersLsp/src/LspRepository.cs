/*
 * Asks the document's language server for signature help, completion items or hover at a caret
 * position, and turns the reply into the editor's parameter-info, member-list or quick-info
 * provider on the completion args. CodeCompletionAsync picks the request from the completion type,
 * and each private async helper sends it, then hands the reply to virtual Fill/Get hooks that
 * subclasses can override. Documentation in any protocol shape (marked strings, a plain string, or
 * plain-text or Markdown markup) goes through the GetMarkupHtml overloads and ends in
 * PlainTextToHtml or Markdig. The two image strips loaded in the constructor are given to every
 * list this repository fills and are released in Dispose. A failed request leaves the args as they
 * were, so no popup appears.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

using Veldevik.Common;

using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Lsp.Detail;

using Markdig;

using OmniSharp.Extensions.JsonRpc.Server;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

using WF = System.Windows.Forms;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Provides base functionality for LSP based code repositories.
    /// </summary>
    public class LspRepository : CodeCompletionRepository, ILspDocumentProvider
    {
        /// <summary>
        /// Standard-DPI icon strip, owned by this repository and released in Dispose; the Images
        /// property throws InvalidOperationException while it is null.
        /// </summary>
        private ImageList internalImages;
        private ImageList internalImagesHighDpi;

        /// <summary>
        /// Initializes a new instance of the <see cref="LspRepository"/> class.
        /// </summary>
        /// <param name="caseSensitive"></param>
        /// <param name="documentProvider">LSP document.</param>
        /// <param name="syntaxTree"></param>
        public LspRepository(
            bool caseSensitive,
            ILspDocumentProvider documentProvider,
            ISyntaxTree syntaxTree = null)
            : base(caseSensitive, syntaxTree)
        {
            // Both strips come from resources embedded next to this type, under the prefix built
            // in LoadImageListFromStrip.
            internalImages = LoadImageListFromStrip("LspImages.png");
            internalImagesHighDpi = LoadImageListFromStrip("LspImagesHighDpi.png");

            // Delegates are passed instead of the lists, so the overridable Images and
            // ImagesHighDpi properties are read each time a delegate is invoked, not once here.
            DisplayScaledImages
                = new DisplayScaledImages(() => Images, () => ImagesHighDpi);
            DocumentProvider = documentProvider;
        }

        /// <inheritdoc/>
        public override ImageList Images => internalImages ?? throw new InvalidOperationException();

        /// <inheritdoc/>
        public override ImageList ImagesHighDpi
            => internalImagesHighDpi ?? throw new InvalidOperationException();

        /// <summary>
        /// Gets LSP document.
        /// </summary>
        public LspDocument Document => DocumentProvider.Document;

        /// <summary>
        /// Gets LSP document provider.
        /// </summary>
        protected ILspDocumentProvider DocumentProvider { get; }

        /// <summary>
        /// Gets or sets display scaled images.
        /// </summary>
        protected DisplayScaledImages DisplayScaledImages { get; private set; }

        /// <summary>
        /// Fills the specified members.
        /// </summary>
        /// <param name="completionItems"></param>
        /// <param name="members">The members to fill.</param>
        /// <param name="selectedIndex"></param>
        public virtual void FillMembers(
            CompletionItem[] completionItems,
            IListMembers members,
            out int selectedIndex)
        {
            // These are the same image list instances for every list filled; ListMembersAsync
            // later replaces Images with the DisplayScaledImages choice.
            members.Images = internalImages;
            members.ImagesHighDpi = internalImagesHighDpi;

            // -1 means no item asked to be preselected; the first preselected item wins, so
            // Preselect flags false, true, true give index 1.
            selectedIndex = -1;
            for (int i = 0; i < completionItems.Length; i++)
            {
                var item = completionItems[i];
                // Every item is added here; any filtering with
                // IsCompletionItemIncludedInListMembers has to happen before the call, as
                // ListMembersAsync does.
                var listMember = CreateLspListMember(members, item);

                members.Add(listMember);

                // The index i matches the member's position in the list only when members started
                // empty.
                if (selectedIndex < 0 && listMember.Selected)
                    selectedIndex = i;
            }
        }

        /// <summary>
        /// Code completes at specified document position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="e"></param>
        public virtual async Task CodeCompletionAsync(Point position, CodeCompletionArgs e)
        {
            // Only RequestException is swallowed here; ListMembersAsync catches every exception
            // around its own request, while ParameterInfoAsync relies on this catch.
            try
            {
                if (e.CompletionType == CodeCompletionType.None)
                    return;

                // Read once so the helper works on the same document even if the provider's
                // Document changes during the await.
                var document = Document;
                if (document is null)
                    return;

                switch (e.CompletionType)
                {
                    case CodeCompletionType.ParameterInfo:
                        await ParameterInfoAsync(position, e, document);
                        break;

                    // CompleteWord and GotoDefinition are served by the completion list, the same
                    // as ListMembers.
                    case CodeCompletionType.ListMembers:
                    case CodeCompletionType.CompleteWord:
                    case CodeCompletionType.GotoDefinition:
                        await ListMembersAsync(position, e, document);
                        break;

                    case CodeCompletionType.QuickInfo:
                        await QuickInfoAsync(position, e, document);
                        break;
                }
            }
            catch (RequestException)
            {
            }
        }

        /// <summary>
        /// Creates new LSP list member.
        /// </summary>
        /// <param name="members"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        protected virtual LspListMember CreateLspListMember(IListMembers members, CompletionItem r)
        {
            // Completion item kinds start at 1 in the protocol (Text is 1), so subtracting 1 makes
            // Text image 0; a Kind of 0 gives -1. Missing documentation becomes an empty string
            // here, whereas the signature hooks return null.
            var member = new LspListMember(members)
            {
                Name = GetListMemberName(r),
                ImageIndex = (int)r.Kind - 1,
                InsertText = GetListMemberInsertText(r),
                Selected = r.Preselect,
                Description = r.Documentation is not null ? GetMarkupHtml(r.Documentation) : string.Empty,
            };

            return member;
        }

        /// <summary>
        /// Gets whether completion item should be added to list of members.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual bool IsCompletionItemIncludedInListMembers(CompletionItem value)
        {
            // Filter hook that ListMembersAsync applies before sorting; the default keeps every
            // item.
            return true;
        }

        /// <summary>
        /// Gets member name given <see cref="CompletionItem"/>.
        /// </summary>
        /// <remarks>
        /// Returns <see cref="CompletionItem.Label"/> by default.
        /// </remarks>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual string GetListMemberName(CompletionItem value)
        {
            return value.Label;
        }

        /// <summary>
        /// Gets member insert text given <see cref="CompletionItem"/>.
        /// </summary>
        /// <remarks>
        /// Returns <see cref="CompletionItem.InsertText"/>
        /// if it is not <see langword="null"/>,
        /// otherwise, if <see cref="CompletionItem.TextEdit"/> is an <see cref="InsertReplaceEdit"/>, returns
        /// <see cref="InsertReplaceEdit.NewText"/>,
        /// or else if it is a <see cref="TextEdit"/>, returns <see cref="TextEdit.NewText"/>.
        /// </remarks>
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual string GetListMemberInsertText(CompletionItem item)
        {
            // InsertText takes priority over TextEdit: with InsertText null and a plain TextEdit
            // whose NewText is "foo()", the result is "foo()"; with neither present the result is
            // null.
            var insertText = item.InsertText;
            if (insertText is not null)
                return insertText;

            var textEdit = item.TextEdit;
            if (textEdit is null)
                return null;

            if (textEdit.IsInsertReplaceEdit)
                return (textEdit.InsertReplaceEdit ?? throw new InvalidOperationException()).NewText;

            if (textEdit.IsTextEdit)
                return (textEdit.TextEdit ?? throw new InvalidOperationException()).NewText;

            // Reached only when the edit union reports neither of its two kinds.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Fills parameter information.
        /// </summary>
        /// <param name="signatureHelp"></param>
        /// <param name="members"></param>
        protected virtual void FillParameterInfo(
            SignatureHelp signatureHelp,
            IListMembers members)
        {
            // Copied to an array so signatures can be indexed and counted while the selected index
            // is worked out.
            var signatures = signatureHelp.Signatures.ToArray();

            // -1 means the server gave no active signature, which lets the loop below choose one.
            int activeSignature = signatureHelp.ActiveSignature ?? -1;
            bool htmlFormatting = members.UseHtmlFormatting;

            for (int iSignature = 0; iSignature < signatures.Length; iSignature++)
            {
                var signatureInformation = signatures[iSignature];
                var member = new LspListMember(members);

                member.Name = GetSignatureName(signatureInformation);

                member.Parameters = new ParameterMembers();

                // Parameters labelled by offsets are skipped, so GetSignatureParameterName never
                // throws NotSupportedException from this loop; a null Parameters list counts as
                // empty.
                var signatureParameters = signatureInformation.Parameters?.Where(
                    x => x.Label.IsLabel) ?? Enumerable.Empty<ParameterInformation>();

                foreach (var y in signatureParameters)
                {
                    var param = member.Parameters.AddParameterMember();
                    param.Name = GetSignatureParameterName(y);
                    param.Text = GetSignatureParameterName(y);
                    param.Description = GetSignatureParameterDescription(y);
                }

                // Fallback choice: the first signature whose count of string-labelled parameters
                // equals the number of signatures. With two signatures having one and two
                // parameters, index 1 is chosen.
                if (activeSignature < 0 && signatureParameters.Count() == signatures.Length)
                {
                    activeSignature = iSignature;
                }

                member.Description = GetSignatureDescription(signatureInformation);
                // The same ActiveParameter from the reply is applied to every signature.
                member.CurrentParamIndex = signatureHelp.ActiveParameter ?? -1;
                members.Add(member);
            }

            // If no signature was chosen, SelIndex keeps whatever value the list already had.
            if (activeSignature >= 0)
                members.SelIndex = activeSignature;
        }

        /// <summary>
        /// Gets signature description.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual string GetSignatureDescription(SignatureInformation value)
        {
            // Missing documentation yields null rather than an empty string.
            var documentation = value.Documentation;
            if (documentation is null)
                return null;

            return GetMarkupHtml(documentation);
        }

        /// <summary>
        /// Gets signature parameter description.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual string GetSignatureParameterDescription(ParameterInformation value)
        {
            var documentation = value.Documentation;
            if (documentation is null)
                return null;

            return GetMarkupHtml(documentation);
        }

        /// <summary>
        /// Gets signature parameter name.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual string GetSignatureParameterName(ParameterInformation value)
        {
            // Only string labels are supported, not label offsets.
            if (!value.Label.IsLabel)
                throw new NotSupportedException();

            // The label string serves as both the parameter's Name and its Text in
            // FillParameterInfo.
            return value.Label.Label;
        }

        /// <summary>
        /// Gets signature name.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual string GetSignatureName(SignatureInformation value)
        {
            return value.Label;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="Component"/>
        /// and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">If true, releases both managed and unmanaged resources;
        /// If false, releases only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The image lists are released only on an explicit dispose, not from a finalizer.
            if (disposing)
            {
                Utilities.Dispose(ref internalImages);
                Utilities.Dispose(ref internalImagesHighDpi);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets HTML document from <see cref="Hover"/> response.
        /// </summary>
        /// <param name="hover"></param>
        /// <returns></returns>
        protected virtual string GetHoverHtml(Hover hover)
        {
            // Hover contents go through the marked-strings-or-markup overload.
            return GetMarkupHtml(hover.Contents);
        }

        /// <summary>
        /// Converts markup contents to HTML.
        /// </summary>
        /// <param name="contents"></param>
        /// <returns></returns>
        protected virtual string GetMarkupHtml(MarkedStringsOrMarkupContent contents)
        {
            // Both the flag and a non-null value are required; a union with neither usable branch
            // throws a plain Exception.
            if (contents.HasMarkedStrings && contents.MarkedStrings != null)
                return GetMarkupHtml(contents.MarkedStrings);
            else if (contents.HasMarkupContent && contents.MarkupContent != null)
                return GetMarkupHtml(contents.MarkupContent);

            throw new Exception();
        }

        /// <summary>
        /// Converts markup contents to HTML.
        /// </summary>
        /// <param name="contents"></param>
        /// <returns></returns>
        protected virtual string GetMarkupHtml(StringOrMarkupContent contents)
        {
            // A plain string branch is treated as plain text, never as Markdown.
            if (contents.HasString && contents.String != null)
                return GetMarkupHtml(contents.String);
            else if (contents.HasMarkupContent && contents.MarkupContent != null)
                return GetMarkupHtml(contents.MarkupContent);

            throw new Exception();
        }

        /// <summary>
        /// Converts contents to HTML.
        /// </summary>
        /// <param name="string"></param>
        /// <returns></returns>
        protected virtual string GetMarkupHtml(string @string)
        {
            return PlainTextToHtml(@string);
        }

        /// <summary>
        /// Converts marked strings to HTML.
        /// </summary>
        /// <param name="strings"></param>
        /// <returns></returns>
        protected virtual string GetMarkupHtml(Container<MarkedString> strings)
        {
            // Returning null for no strings or only empty values lets QuickInfoAsync skip the
            // tooltip instead of showing an empty one.
            if (!strings.Any() ||
                    strings.All(x => string.IsNullOrEmpty(x.Value)))
            {
                return null;
            }

            // The language tag of each marked string is not used; ["a", "b"] becomes "a\nb" and
            // then "a<br/>b".
            return PlainTextToHtml(GetMarkedStringsText(strings));
        }

        /// <summary>
        /// Converts markup content to HTML.
        /// </summary>
        /// <param name="markupContent"></param>
        /// <returns></returns>
        protected virtual string GetMarkupHtml(MarkupContent markupContent)
        {
            // A null Value returns null for either known kind; any other kind throws.
            switch (markupContent.Kind)
            {
                case MarkupKind.PlainText:
                    if (markupContent.Value is null)
                        return null;
                    return PlainTextToHtml(markupContent.Value);
                case MarkupKind.Markdown:
                    if (markupContent.Value is null)
                        return null;
                    return MarkdownToHtml(markupContent.Value);
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Converts marked strings to plain text.
        /// </summary>
        /// <param name="strings"></param>
        /// <returns></returns>
        protected virtual string GetMarkedStringsText(Container<MarkedString> strings)
        {
            // string.Join turns null values into empty segments, so a null marked string leaves an
            // empty line.
            return string.Join("\n", strings.Select(x => x.Value).ToArray());
        }

        /// <summary>
        /// Converts plain text to HTML.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        protected virtual string PlainTextToHtml(string text)
        {
            // The text is HTML-encoded and only line feeds become breaks, so a "\r\n" pair
            // becomes "\r<br/>"; null input returns null.
            return WebUtility.HtmlEncode(text)?.Replace("\n", "<br/>");
        }

        /// <summary>
        /// Converts Markdown text to HTML.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        protected virtual string MarkdownToHtml(string text)
        {
            // Uses Markdig's default pipeline, with no extensions enabled.
            return Markdown.ToHtml(text);
        }

        /// <summary>
        /// Gets text edit of the list members given <see cref="CompletionItem"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual TextEditOrInsertReplaceEdit GetListMembersTextEdit(CompletionItem item)
        {
            // Override hook for the replacement range; when it returns null, ListMembersAsync
            // computes the range from the word before the caret.
            return item.TextEdit;
        }

        /// <summary>
        /// Loads image list from embedded resource.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        private static ImageList LoadImageListFromStrip(string resourceName)
        {
            // The resource is looked up in the assembly holding LspRepository, under the Images
            // folder namespace.
            return ImageListHelper.LoadImageListFromStrip(
                typeof(LspRepository),
                "Veldevik.Syntax.Parsers.Lsp.Images." + resourceName);
        }

        private async Task ParameterInfoAsync(
            Point position,
            CodeCompletionArgs e,
            LspDocument document)
        {
            // Point.Y becomes the protocol line and Point.X the character offset.
            var signatureHelp = await document.Client.TextDocument.RequestSignatureHelp(new()
            {
                TextDocument = document.FileName,
                Position = new(position.Y, position.X),
            });

            // The provider is set only when at least one signature came back; otherwise the args
            // keep their previous state.
            if (signatureHelp != null && signatureHelp.Signatures.Any())
            {
                var parameterInfo = new ParameterInfo();

                FillParameterInfo(signatureHelp, parameterInfo);

                e.Provider = parameterInfo;
                e.ToolTip = true;
            }
        }

        private TextEditOrInsertReplaceEdit CalculateListMembersTextEdit(
            Point position,
            LspDocument document)
        {
            // The caret's row indexes the document's lines directly.
            var line = document.Strings[position.Y];
            // An empty line gives no computed range, so the args keep their start and end
            // positions.
            if (line.Length == 0)
                return null;

            // Clamping keeps the index inside the line when the caret sits at or past its end.
            var x = MathUtilities.Clamp(position.X, 0, line.Length - 1);

            // Walks left over letters and digits to the start of the word; x stops on the first
            // other character or at -1. For "foo.ba" with caret X 6, x is clamped to 5 and stops
            // at the dot at 3, so the range starts at column 4. Underscores count as word breaks.
            for (; x >= 0; x--)
            {
                if (!char.IsLetterOrDigit(line[x]))
                    break;
            }

            // The range ends at the caret, converted to a protocol position.
            return new TextEdit
            {
                Range = new(
                    new(position.Y, x + 1),
                    position.PointToLspPosition()),
            };
        }

        private async Task ListMembersAsync(
            Point position,
            CodeCompletionArgs e,
            LspDocument document)
        {
            // Stays null if the request throws or the server returns no list, which ends the
            // method with no popup.
            CompletionItem[] completionItems = null;
            try
            {
                var completionList = await document.Client.TextDocument.RequestCompletion(new()
                {
                    TextDocument = document.FileName,
                    Position = new(position.Y, position.X),
                });

                // Filtering happens before sorting; OrderBy is stable, so items with equal
                // SortText keep the server's order, and a null SortText sorts first.
                completionItems = completionList
                    ?.Where(IsCompletionItemIncludedInListMembers)
                    .OrderBy(x => x.SortText)
                    .ToArray();
            }
            catch
            {
            }

            if (completionItems is null)
                return;

            // An empty list after filtering shows no popup.
            if (completionItems.Length == 0)
                return;

            LspListMembers lspMembers = new();
            var startPosition = e.StartPosition;

            FillMembers(completionItems, lspMembers, out var selectedIndex);
            // Replaces the Images value FillMembers set; ImagesHighDpi keeps the value assigned
            // there.
            lspMembers.Images = DisplayScaledImages.Images;

            e.Provider = lspMembers;
            e.ToolTip = false;

            // -1 when no item was preselected.
            lspMembers.SelIndex = selectedIndex;
            lspMembers.InvokeChar = e.KeyChar;

            // Only the first item's edit sets the replacement range for the whole list.
            var textEdit = GetListMembersTextEdit(completionItems[0]) ?? CalculateListMembersTextEdit(position, document);
            // Only a plain TextEdit range updates the positions; otherwise StartPosition and
            // EndPosition stay as the caller set them.
            var textEditRange = textEdit?.TextEdit;
            if (textEditRange != null)
            {
                // Converted back to editor points so the accepted item replaces exactly this span.
                e.StartPosition = textEditRange.Range.Start.LspPositionToPoint();
                e.EndPosition = textEditRange.Range.End.LspPositionToPoint();
            }

            e.Provider = lspMembers;
        }

        private async Task QuickInfoAsync(
            Point position,
            CodeCompletionArgs e,
            LspDocument document)
        {
            // Hover is requested only when the server's hover capability reads as the boolean
            // true; a null anywhere along the chain also returns.
            if (document.Client?.ServerSettings?.Capabilities?.HoverProvider?.Bool != true)
                return;

            Hover hover = null;

            try
            {
                // The file path is turned into a document URI for this request.
                hover = await document.Client.TextDocument.RequestHover(new()
                {
                    TextDocument = DocumentUri.FromFileSystemPath(document.FileName),
                    Position = new(position.Y, position.X),
                });
            }
            catch (RequestException)
            {
            }

            // A null reply or a failed request leaves the args untouched.
            if (hover is null)
                return;

            var html = GetHoverHtml(hover);
            // Null HTML, for instance from all-empty marked strings, shows no tooltip.
            if (html is null)
                return;

            var quickInfo = new QuickInfo();
            quickInfo.Text = html;

            e.Provider = quickInfo;
            e.ToolTip = true;
        }
    }
}

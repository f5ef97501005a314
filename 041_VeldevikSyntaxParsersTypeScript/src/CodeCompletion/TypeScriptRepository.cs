using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Compiler;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.TypeScript.CodeCompletion;

namespace Veldevik.Syntax.Parsers.TypeScript
{
    /// <summary>
    /// The TypeScript language service for a parser's document: the project's V8Parser, asked about
    /// this document, with results turned into the editor's completion lists and tips.
    /// </summary>
    public class TypeScriptRepository : CodeCompletionRepository, ITypeScriptRepository
    {
        private readonly TypeScriptParser owner;
        private readonly ITypeScriptProject project;
        private readonly ScriptKind scriptKind;
        private string fileName;

        public TypeScriptRepository(TypeScriptParser owner, ITypeScriptProject project, ScriptKind scriptKind, bool caseSensitive)
            : base(caseSensitive, owner?.SyntaxTree)
        {
            this.owner = owner;
            this.project = project;
            this.scriptKind = scriptKind;
            // The parser's file name may be set before its repository is made.
            this.fileName = string.IsNullOrEmpty(owner?.FileName) ? null : owner.FileName;
            DefaultExtension = scriptKind == ScriptKind.JS ? ".js" : ".ts";
        }

        public string FileName
        {
            get { return fileName ?? "Untitled" + DefaultExtension; }
            set { fileName = value; }
        }

        public string DefaultExtension { get; set; }

        /// <summary>The parser of the parser's project, or of the default project.</summary>
        protected V8Parser Parser => (project ?? TypeScriptProject.DefaultProject).Parser;

        public void ReplaceDocument(string fileName, string text) => Parser.ReplaceDocument(fileName, text, scriptKind);

        public void RemoveDocument(string fileName) => Parser.RemoveDocument(fileName);

        public bool HasDocument(string fileName) => Parser.HasDocument(fileName);

        public string GetDocumentText(string fileName) => Parser.GetDocumentText(fileName);

        public IEnumerable<Diagnostic> GetDiagnostics() => Parser.GetDiagnostics(FileName) ?? Enumerable.Empty<Diagnostic>();

        public IEnumerable<OutliningSpan> GetOutliningSpans() => Parser.GetOutliningSpans(FileName);

        public IList<NodeData> GetStructureGuideNode() => Parser.GetStructureGuideNode(FileName);

        public IEnumerable<ClassifiedSpan> GetClassifications(int start, int length) => Parser.GetClassifications(FileName, start, length);

        public IEnumerable<CompletionEntry> GetCompletionsAtPosition(Point position) => Parser.GetCompletionsAtPosition(FileName, position);

        public void FillMembers(IEnumerable<CompletionEntry> completions, IListMembers members, Point position, out int selIndex)
        {
            selIndex = -1;
            foreach (var entry in completions)
            {
                var member = new TypeScriptListMember(members, FileName, entry.Name, Parser, position)
                {
                    Name = entry.Name,
                    InsertText = entry.InsertText,
                    ImageIndex = GetImageIndex(entry.Kind),
                };
                // The service's recommended entry is the one selected first.
                if (entry.IsRecommended && selIndex < 0)
                    selIndex = members.Count;
                members.Add(member);
            }
        }

        public SignatureHelpItems GetSignatureHelpItems(Point position) => Parser.GetSignatureHelpItems(FileName, position);

        public void FillParameterInfo(SignatureHelpItems items, IParameterInfo parameterInfo, Point position)
        {
            bool useFormatting = parameterInfo.UseHtmlFormatting;
            foreach (var item in items.Items)
            {
                var member = new ListMember(parameterInfo)
                {
                    Name = string.Concat(item.PrefixDisplayParts.Select(x => x.Text)).TrimEnd('('),
                    DataType = string.Concat(item.SuffixDisplayParts.Select(x => x.Text)),
                    Description = item.GetDescription(),
                    Parameters = new ParameterMembers(),
                    CurrentParamIndex = items.ArgumentIndex,
                };
                foreach (var parameter in item.Parameters)
                {
                    var p = member.Parameters.AddParameterMember();
                    p.Name = parameter.Name;
                    p.Text = parameter.ToDisplayString(useFormatting, null);
                    p.Description = parameter.GetDescription();
                }
                parameterInfo.Add(member);
            }
            if (parameterInfo is ParameterInfo info)
                info.CurrentParamIndex = items.ArgumentIndex;
            parameterInfo.SelIndex = items.SelectedItemIndex;
        }

        public Common.TypeScript.Types.QuickInfo GetQuickInfoAtPosition(Point position) => Parser.GetQuickInfoAtPosition(FileName, position);

        public IQuickInfo GetQuickInfo(Common.TypeScript.Types.QuickInfo info)
        {
            if (info == null)
                return null;
            var result = new Syntax.CodeCompletion.QuickInfo(GetImageIndex(info.Kind.Value));
            var text = info.DisplayParts.ToDisplayString(result.UseHtmlFormatting, null);
            var documentation = info.GetDescription();
            result.Text = documentation == string.Empty ? text : text + "\r\n" + documentation;
            return result;
        }

        public IQuickInfo QuickInfo(Point position) => GetQuickInfo(GetQuickInfoAtPosition(position));

        public bool IsValidBraceCompletionAtPosition(Point position, char openBrace, out char closingBrace)
        {
            switch (openBrace)
            {
                case '(': closingBrace = ')'; break;
                case '[': closingBrace = ']'; break;
                case '{': closingBrace = '}'; break;
                case '<': closingBrace = '>'; break;
                default: closingBrace = openBrace; break;
            }
            return Parser.IsValidBraceCompletionAtPosition(FileName, position, openBrace);
        }

        public TextInsertion GetDocCommentTemplateAtPosition(Point position) => Parser.GetDocCommentTemplateAtPosition(FileName, position);

        public IEnumerable<CodeFixAction> GetCodeFixesAtPosition(ISyntaxError error)
        {
            int code;
            if (error == null || !int.TryParse(error.ErrorCode, out code))
                return null;
            return Parser.GetCodeFixesAtPosition(FileName, error.Range.StartPoint, error.Range.EndPoint, code);
        }

        public IEnumerable<ApplicableRefactorInfo> GetApplicableRefactors(Point startPos, Point endPos) =>
            Parser.GetApplicableRefactors(FileName, startPos, endPos);

        public RefactorEditInfo GetTextChangesForRefactor(ICodeRefactor refactor) =>
            Parser.GetEditsForRefactor(FileName, refactor.Position, refactor.EndPos, refactor.Name, refactor.ActionName);

        public void FillCodeFixes(IList<ICodeFix> fixes, IListMembers items)
        {
            foreach (var fix in fixes)
            {
                var member = items.AddListMember();
                member.Name = fix.Description;
                member.Obj = fix;
            }
        }

        public void FillCodeRefactors(IList<ICodeRefactor> refactors, IListMembers items)
        {
            foreach (var refactor in refactors)
            {
                var member = items.AddListMember();
                member.Name = refactor.ActionDescription;
                member.Description = refactor.Description;
                member.Obj = refactor;
            }
        }

        public int GetPositionOfLineAndCharacter(Point position) => Parser.GetPositionOfLineAndCharacter(FileName, position);

        public Point GetLineAndCharacterOfPosition(int position) => Parser.GetLineAndCharacterOfPosition(FileName, position);

        public NodeData GetSmartFormatSymbol(int position) => Parser.GetSmartFormatSymbol(FileName, position);

        public IEnumerable<TextChange> GetFormattingEditsForRange(int start, int end, bool useSpaces, int spacesInTab, bool applyChanges, out string newText)
        {
            var changes = Parser.GetFormattingEditsForRange(FileName, start, end, GetFormatOptions(useSpaces, spacesInTab)).ToArray();
            newText = Apply(changes, applyChanges);
            return changes;
        }

        public IEnumerable<TextChange> GetFormattingEditsAfterKeystroke(int position, string key, bool useSpaces, int spacesInTab, bool applyChanges, out string newText)
        {
            var changes = Parser.GetFormattingEditsAfterKeystroke(FileName, position, key, GetFormatOptions(useSpaces, spacesInTab)).ToArray();
            newText = Apply(changes, applyChanges);
            return changes;
        }

        public int GetIndentationAtPosition(Point position, bool useSpaces, int spacesInTab) =>
            Parser.GetIndentationAtPosition(FileName, position, GetFormatOptions(useSpaces, spacesInTab));

        public TextSpan GetBreakpointStatementAtPosition(Point position) => Parser.GetBreakpointStatementAtPosition(FileName, position);

        public IEnumerable<ReferenceEntry> GetReferencesAtPosition(Point position)
        {
            return Parser.FindReferences(FileName, position).SelectMany(x => x.References);
        }

        /// <summary>The references in this document (its highlights).</summary>
        public IEnumerable<ReferenceEntry> GetOccurrencesAtPosition(Point position)
        {
            return Parser.GetDocumentHighlights(FileName, position)
                .SelectMany(x => x.HighlightSpans.Select(span => new ReferenceEntry(span, x.FileName, false, null)));
        }

        public IEnumerable<DefinitionInfo> FindDeclarations(Point position) => Parser.GetDefinitionAtPosition(FileName, position);

        private FormatCodeOptions GetFormatOptions(bool useSpaces, int spacesInTab)
        {
            var options = Parser.GetDefaultFormatCodeOptions();
            options.ConvertTabsToSpaces = useSpaces;
            options.IndentSize = spacesInTab;
            options.TabSize = spacesInTab;
            return options;
        }

        /// <summary>
        /// The document's text with the edits applied (spans of the text before the edits), or the
        /// text as it is when not asked to apply.
        /// </summary>
        private string Apply(IEnumerable<TextChange> changes, bool applyChanges)
        {
            var text = GetDocumentText(FileName) ?? string.Empty;
            if (!applyChanges)
                return text;
            foreach (var change in changes.OrderByDescending(x => x.Span.Start))
                text = text.Substring(0, change.Span.Start) + change.NewText + text.Substring(change.Span.End);
            return text;
        }

        /// <summary>
        /// The completion image of a script element kind (the indexes TypeScriptListMember's
        /// categories use).
        /// </summary>
        private static int GetImageIndex(string kind)
        {
            switch (kind)
            {
                case "module": return 47;
                case "class": case "local class": return 1;
                case "const": return 6;
                case "type": return 11;
                case "enum": return 16;
                case "enum member": return 21;
                case "var": case "let": case "local var": case "parameter": case "local function": return 33;
                case "interface": return 36;
                case "method": case "function": case "construct": case "call": return 42;
                case "property": case "getter": case "setter": case "accessor": case "index": return 52;
                case "keyword": case "primitive type": return 62;
                default: return -1;
            }
        }
    }
}

using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.TypeScript
{
    /// <summary>
    /// The TypeScript language service for one document of a parser: each call is V8Parser's call
    /// for that document, with editor positions (Point: X is the column, Y the line, 0-based).
    /// </summary>
    public interface ITypeScriptRepository : ICodeCompletionRepository
    {
        /// <summary>The document's name; a default name with DefaultExtension when none is set.</summary>
        string FileName { get; set; }

        string DefaultExtension { get; set; }

        void ReplaceDocument(string fileName, string text);

        void RemoveDocument(string fileName);

        bool HasDocument(string fileName);

        string GetDocumentText(string fileName);

        IEnumerable<Diagnostic> GetDiagnostics();

        IEnumerable<OutliningSpan> GetOutliningSpans();

        IList<NodeData> GetStructureGuideNode();

        IEnumerable<ClassifiedSpan> GetClassifications(int start, int length);

        IEnumerable<CompletionEntry> GetCompletionsAtPosition(Point position);

        void FillMembers(IEnumerable<CompletionEntry> completions, IListMembers members, Point position, out int selIndex);

        SignatureHelpItems GetSignatureHelpItems(Point position);

        void FillParameterInfo(SignatureHelpItems items, IParameterInfo parameterInfo, Point position);

        Common.TypeScript.Types.QuickInfo GetQuickInfoAtPosition(Point position);

        IQuickInfo GetQuickInfo(Common.TypeScript.Types.QuickInfo info);

        IQuickInfo QuickInfo(Point position);

        bool IsValidBraceCompletionAtPosition(Point position, char openBrace, out char closingBrace);

        TextInsertion GetDocCommentTemplateAtPosition(Point position);

        IEnumerable<CodeFixAction> GetCodeFixesAtPosition(ISyntaxError error);

        IEnumerable<ApplicableRefactorInfo> GetApplicableRefactors(Point startPos, Point endPos);

        RefactorEditInfo GetTextChangesForRefactor(ICodeRefactor refactor);

        void FillCodeFixes(IList<ICodeFix> fixes, IListMembers items);

        void FillCodeRefactors(IList<ICodeRefactor> refactors, IListMembers items);

        int GetPositionOfLineAndCharacter(Point position);

        Point GetLineAndCharacterOfPosition(int position);

        NodeData GetSmartFormatSymbol(int position);

        IEnumerable<TextChange> GetFormattingEditsForRange(int start, int end, bool useSpaces, int spacesInTab, bool applyChanges, out string newText);

        IEnumerable<TextChange> GetFormattingEditsAfterKeystroke(int position, string key, bool useSpaces, int spacesInTab, bool applyChanges, out string newText);

        int GetIndentationAtPosition(Point position, bool useSpaces, int spacesInTab);

        TextSpan GetBreakpointStatementAtPosition(Point position);

        IEnumerable<ReferenceEntry> GetReferencesAtPosition(Point position);

        IEnumerable<ReferenceEntry> GetOccurrencesAtPosition(Point position);

        IEnumerable<DefinitionInfo> FindDeclarations(Point position);
    }
}

/*
 * The base of the C# and Visual Basic parsers over Roslyn. Reparsing puts the text into the
 * repository's document of the shared solution, colours it through the Tokenizer and folds the
 * language's declarations plus its #region directives. Code completion answers member lists,
 * words in scope, parameter info and quick info from the repository.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    using SyntaxNode = Microsoft.CodeAnalysis.SyntaxNode;

    /// <summary>
    /// Represents the base of the parsers that use Microsoft Roslyn.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public abstract class RoslynParser : SyntaxParser
    {
        /// <summary>
        /// Index of the style of type names (after the default styles).
        /// </summary>
        public const int TypeNamesStyle = (int)SyntaxTextStyleID.CodeSnippet + 1;

        private IRoslynSolution roslynSolution;
        private Tokenizer tokenizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynParser"/> class.
        /// </summary>
        /// <param name="roslynSolution">Roslyn solution to use.</param>
        protected RoslynParser(IRoslynSolution roslynSolution)
        {
            this.roslynSolution = roslynSolution;
            ResetCodeCompletionChars();
            ResetAutoIndentChars();
            ResetSmartFormatChars();
        }

        /// <summary>
        /// Gets or sets the solution the parser's document belongs to; a new repository is built on it.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IRoslynSolution RoslynSolution
        {
            get
            {
                return roslynSolution;
            }

            set
            {
                if (roslynSolution == value)
                    return;
                roslynSolution = value;
                if (HasCompletionRepository)
                    CompletionRepository = null;
            }
        }

        /// <summary>
        /// Gets or sets the name of the project the parsed file belongs to.
        /// </summary>
        [DefaultValue(null)]
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets the Roslyn repository of the parser.
        /// </summary>
        [Browsable(false)]
        public RoslynRepository Repository => CompletionRepository as RoslynRepository;

        /// <summary>
        /// Gets the tokenizer that colours the text.
        /// </summary>
        [Browsable(false)]
        public Tokenizer Tokenizer => tokenizer ?? (tokenizer = CreateTokenizer());

        /// <summary>
        /// Gets the Roslyn syntax tree of the last parse.
        /// </summary>
        [Browsable(false)]
        public Microsoft.CodeAnalysis.SyntaxTree RoslynSyntaxTree { get; private set; }

        /// <summary>
        /// Determines whether this parser supports content dividers.
        /// </summary>
        public virtual bool SupportsContentDividers()
        {
            return false;
        }

        /// <summary>
        /// Adds the lines a divider line is drawn above (type and member declarations).
        /// </summary>
        public virtual int GetContentDividers(IList<int> dividers)
        {
            int count = dividers.Count;
            var tree = GetRoslynSyntaxTree();
            if (SupportsContentDividers())
                ProcessDividers(dividers, new SpanResolver(tree), tree.GetRoot());
            return dividers.Count - count;
        }

        /// <summary>
        /// Reparses the text: updates the document, its colouring and the folded ranges.
        /// </summary>
        public override void ReparseText()
        {
            var document = Repository.SetText(FileName, string.Join("\n", Strings.Cast<string>()));
            RoslynSyntaxTree = document.GetSyntaxTreeAsync().GetAwaiter().GetResult();
            Tokenizer.Update(document);
            FoldedRanges.BeginUpdate();
            try
            {
                FoldedRanges.Clear();
                if ((Options & SyntaxOptions.Outline) != 0)
                {
                    var ranges = new List<IRange>();
                    Outline(ranges);
                    foreach (var range in ranges)
                        FoldedRanges.Add(range);
                }
            }
            finally
            {
                FoldedRanges.EndUpdate();
            }

            base.ReparseText();
        }

        /// <summary>
        /// Colours one token of a line from the tokenizer.
        /// </summary>
        public override int ParseText(int state, int line, string str, ref int pos, ref int len, ref int style)
        {
            Tokenizer.NextToken(line, str ?? string.Empty, ref pos, ref len, ref style);
            return 0;
        }

        /// <summary>
        /// Adds the outlining regions: declarations (namespaces, types, members), then #region blocks.
        /// </summary>
        public override int Outline(IList<IRange> ranges)
        {
            int count = ranges.Count;
            var tree = GetRoslynSyntaxTree();
            var resolver = new SpanResolver(tree);
            var root = tree.GetRoot();
            OutlineNodes(ranges, resolver, root, 0);
            OutlineRegions(ranges, resolver, root, 0);
            return ranges.Count - count;
        }

        /// <summary>
        /// Adds the syntax errors Roslyn found in the last parse (when <see cref="SyntaxOptions.ReportErrors"/> is set).
        /// </summary>
        public override int GetSyntaxErrors(IList<ISyntaxError> errors)
        {
            int count = errors.Count;
            if ((Options & SyntaxOptions.ReportErrors) == 0)
                return 0;
            foreach (var diagnostic in GetRoslynSyntaxTree().GetDiagnostics().Where(x => x.Severity >= DiagnosticSeverity.Warning))
            {
                var span = diagnostic.Location.GetLineSpan();
                errors.Add(new SyntaxError(new Point(span.StartLinePosition.Character, span.StartLinePosition.Line),
                    new Point(span.EndLinePosition.Character, span.EndLinePosition.Line), diagnostic.Id, diagnostic.GetMessage())
                {
                    ErrorCode = diagnostic.Id,
                    ErrorType = diagnostic.Severity == DiagnosticSeverity.Error ? SyntaxErrorType.Error : SyntaxErrorType.Warning,
                    FileName = FileName,
                });
            }

            return errors.Count - count;
        }

        /// <summary>
        /// Gives the completion a typed character starts: '.' lists members, '(' and ',' show parameter info.
        /// </summary>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            switch (ch)
            {
                case '.':
                    return CodeCompletionType.ListMembers;
                case '(':
                case ',':
                    return CodeCompletionType.ParameterInfo;
                default:
                    return base.GetCompletionType(ch);
            }
        }

        /// <summary>
        /// Fills <paramref name="e"/> with the members, words, parameter info or quick info at the position.
        /// </summary>
        public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
        {
            var type = GetCompletionType(e);
            e.CompletionType = type;
            var lines = Strings.Cast<string>().ToList();
            while (lines.Count <= position.Y)
                lines.Add(string.Empty);
            if (text != null)
                lines[position.Y] = text;
            var document = Repository.SetText(FileName, string.Join("\n", lines));
            var sourceText = document.GetTextAsync().GetAwaiter().GetResult();
            int offset = sourceText.Lines[position.Y].Start + Math.Min(position.X, lines[position.Y].Length);
            TextSpan span;
            switch (type)
            {
                case CodeCompletionType.ListMembers:
                case CodeCompletionType.CompleteWord:
                case CodeCompletionType.ListWords:
                case CodeCompletionType.Names:
                case CodeCompletionType.NamesPlus:
                case CodeCompletionType.All:
                    var members = Repository.GetListMembers(offset, type == CodeCompletionType.ListMembers, out span);
                    e.Provider = members;
                    e.NeedShow = members.Count > 0;
                    break;
                case CodeCompletionType.ParameterInfo:
                case CodeCompletionType.Overload:
                    var trigger = new SignatureHelpTriggerInfo
                    {
                        TriggerReason = e.KeyChar != '\0' ? SignatureHelpTriggerReason.TypeCharCommand : SignatureHelpTriggerReason.InvokeSignatureHelpCommand,
                        TriggerCharacter = e.KeyChar != '\0' ? e.KeyChar : (char?)null,
                    };
                    var parameters = Repository.GetParameterInfo(offset, trigger, out span);
                    e.Provider = parameters;
                    e.NeedShow = parameters != null;
                    e.ToolTip = true;
                    break;
                case CodeCompletionType.QuickInfo:
                    var info = Repository.GetQuickInfo(offset, out span);
                    e.Provider = info;
                    e.NeedShow = info != null;
                    e.ToolTip = true;
                    break;
                default:
                    return;
            }

            var lineSpan = sourceText.Lines.GetLinePositionSpan(span);
            e.StartPosition = new Point(lineSpan.Start.Character, lineSpan.Start.Line);
            e.EndPosition = new Point(lineSpan.End.Character, lineSpan.End.Line);
        }

        /// <summary>
        /// Creates the tokenizer used by this parser.
        /// </summary>
        protected virtual Tokenizer CreateTokenizer()
        {
            return new Tokenizer(this);
        }

        /// <summary>
        /// Registers the default styles and the style of type names.
        /// </summary>
        protected override void InitStyles()
        {
            base.InitStyles();
            AddStyle("TypeNames", Color.Teal);
        }

        /// <summary>
        /// Defines how code lines will be devided to fit in before- and after-methods.
        /// </summary>
        protected virtual void ProcessDividers(IList<int> dividers, SpanResolver resolver, SyntaxNode node)
        {
            if (Repository.IsContentDivider(node, out TextSpan span))
                dividers.Add(resolver.GetLineSpan(span).StartLinePosition.Line);
            foreach (var child in node.ChildNodes())
                ProcessDividers(dividers, resolver, child);
        }

        /// <summary>
        /// Adds the ranges of the nodes the repository folds that span more than one line; a node
        /// inside another gets the next level.
        /// </summary>
        protected virtual void OutlineNodes(IList<IRange> ranges, SpanResolver resolver, SyntaxNode node, int level)
        {
            foreach (var child in node.ChildNodes())
            {
                int childLevel = level;
                if (Repository.IsOutlineNode(child, out TextSpan span))
                {
                    var lineSpan = resolver.GetLineSpan(span);
                    if (lineSpan.EndLinePosition.Line > lineSpan.StartLinePosition.Line)
                    {
                        ranges.Add(new OutlineRange(new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                            new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line), level));
                        childLevel++;
                    }
                }

                OutlineNodes(ranges, resolver, child, childLevel);
            }
        }

        /// <summary>
        /// Processes outlining regions (#region directives).
        /// </summary>
        protected virtual void OutlineRegions(IList<IRange> ranges, SpanResolver resolver, SyntaxNode node, int level)
        {
        }

        private Microsoft.CodeAnalysis.SyntaxTree GetRoslynSyntaxTree()
        {
            if (RoslynSyntaxTree == null)
                ReparseText();
            return RoslynSyntaxTree;
        }
    }
}

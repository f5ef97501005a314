/*
 * Adds Visual Basic behaviour on top of RoslynParser. It maps typed characters to completion
 * actions and supplies the default option and character sets, and each ShouldSerialize check
 * compares against the same ParserConsts value its Reset method assigns. It builds a VbRepository
 * and a VbTokenizer for the parser. It walks the Roslyn syntax tree to collect divider lines,
 * using Repository.IsContentDivider to pick the nodes, and pairs region directives into outline
 * ranges.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    // Veldevik.Syntax.SyntaxNode (an enclosing namespace) would hide Roslyn's.
    using SyntaxNode = Microsoft.CodeAnalysis.SyntaxNode;

    /// <summary>
    /// Represents a parser for Visual Basic language.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(RoslynParser), "Images.VbParser.Icon.bmp")]
    public class VbParser : RoslynParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VbParser"/> class.
        /// </summary>
        public VbParser()
            : this(VbSolution.DefaultSolution)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VbParser"/> class.
        /// </summary>
        /// <param name="roslynSolution">Roslyn solution to use.</param>
        public VbParser(IRoslynSolution roslynSolution)
            : base(roslynSolution)
        {
            // CreateRepository reads RoslynSolution, so the solution given here is the one every
            // new repository is built on.
            RoslynSolution = roslynSolution;
        }

        /// <summary>
        /// Returns <see cref="CodeCompletionType"/> corresponding to specified character.
        /// </summary>
        /// <param name="ch">Character.</param>
        /// <returns><see cref="CodeCompletionType"/> corresponding to specified character.</returns>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            // Only these characters get Visual Basic specific handling; every other character,
            // including other entries of CodeCompletionChars, is classified by the base parser.
            switch (ch)
            {
                case ' ':
                case '=':
                    return CodeCompletionType.QuickInfo;
                case ',':
                    return CodeCompletionType.Overload;
                case '<':
                    return CodeCompletionType.QuickInfo;
                case '>':
                    return CodeCompletionType.CloseToolTip;
                case '\'': // comment start/XML doc comment start
                    return CodeCompletionType.Comment;
                default:
                    return base.GetCompletionType(ch);
            }
        }

        /// <summary>
        /// Resets the <see cref="RoslynParser.Options"/> to the default values.
        /// </summary>
        public override void ResetOptions()
        {
            // ShouldSerializeOptions compares Options with this same ParserConsts value.
            Options = ParserConsts.DefaultVbSyntaxOptions;
        }

        /// <summary>
        /// Creates a new code completion repository for this parser.
        /// </summary>
        /// <returns>A new instance of <see cref="ICodeCompletionRepository"/>.</returns>
        public override ICodeCompletionRepository CreateRepository()
        {
            // The repository copies the parser's current ProjectName at creation, so a later
            // change to ProjectName only affects repositories created afterwards.
            VbRepository result = new VbRepository(this, RoslynSolution, false)
            {
                ProjectName = ProjectName,
            };

            return result;
        }

        /// <summary>
        /// Resets the <see cref="RoslynParser.SmartFormatChars"/> to the default.
        /// </summary>
        public override void ResetSmartFormatChars()
        {
            // The default string is turned into a new array on each reset, so later edits to
            // SmartFormatChars do not touch ParserConsts.
            SmartFormatChars = ParserConsts.DefaultVbSmartFormatChars.ToCharArray();
        }

        /// <summary>
        /// Resets the <see cref="RoslynParser.CodeCompletionChars"/> to the default.
        /// </summary>
        public override void ResetCodeCompletionChars()
        {
            CodeCompletionChars = ParserConsts.DefaultVbCodeCompletionChars.ToCharArray();
        }

        /// <summary>
        /// Resets the <see cref="RoslynParser.AutoIndentChars"/> to the default.
        /// </summary>
        public override void ResetAutoIndentChars()
        {
            AutoIndentChars = ParserConsts.DefaultVbAutoIndentChars.ToCharArray();
        }

        /// <summary>
        /// Determines whether the value of <see cref="RoslynParser.SmartFormatChars"/> differs from the default.
        /// </summary>
        /// <returns>True if value of <see cref="RoslynParser.SmartFormatChars"/> differs from the default, otherwise false.</returns>
        public override bool ShouldSerializeSmartFormatChars()
        {
            // The array is rebuilt into a string and compared by content and order, so the same
            // characters in a different order count as changed and get serialized.
            return new string(SmartFormatChars) != ParserConsts.DefaultVbSmartFormatChars;
        }

        /// <summary>
        /// Determines whether the value of <see cref="RoslynParser.CodeCompletionChars"/> differs from the default.
        /// </summary>
        /// <returns>True if value of <see cref="RoslynParser.CodeCompletionChars"/> differs from the default, otherwise false.</returns>
        public override bool ShouldSerializeCodeCompletionChars()
        {
            return new string(CodeCompletionChars) != ParserConsts.DefaultVbCodeCompletionChars;
        }

        /// <summary>
        /// Determines whether the value of <see cref="RoslynParser.AutoIndentChars"/>  differs from the default.
        /// </summary>
        /// <returns>True if value of <see cref="RoslynParser.AutoIndentChars"/>  differs from the default, otherwise false.</returns>
        public override bool ShouldSerializeAutoIndentChars()
        {
            return new string(AutoIndentChars) != ParserConsts.DefaultVbAutoIndentChars;
        }

        /// <summary>
        /// Determines whether the value of <see cref="RoslynParser.Options"/> differs from the default.
        /// </summary>
        /// <returns>True if value of <see cref="RoslynParser.Options"/> differs from the default, otherwise false.</returns>
        public override bool ShouldSerializeOptions()
        {
            return !(Options == ParserConsts.DefaultVbSyntaxOptions);
        }

        /// <summary>
        /// Gets single line comment start string.
        /// </summary>
        /// <returns>Visual Basic single line comment start string.</returns>
        public override string GetSingleLineComment()
        {
            // This is the same apostrophe that GetCompletionType maps to
            // CodeCompletionType.Comment.
            return "'";
        }

        /// <summary>
        /// Determines whether this parser supports content dividers.
        /// </summary>
        /// <returns>True.</returns>
        public override bool SupportsContentDividers()
        {
            // The divider lines themselves come from ProcessDividers below.
            return true;
        }

        /// <summary>
        /// Initializes the language settings before highlighting.
        /// </summary>
        protected override void InitLanguage()
        {
            Scheme.FileType = "vb";
        }

        /// <summary>
        /// Creates the tokenizer used by this parser.
        /// </summary>
        /// <returns>A new instance of <see cref="VbTokenizer"/>.</returns>
        protected override Tokenizer CreateTokenizer()
        {
            return new VbTokenizer(this);
        }

        /// <summary>
        /// Defines how code lines will be devided to fit in before- and after-methods.
        /// </summary>
        /// <param name="dividers">List to which put code lines numbers that should be divided.</param>
        /// <param name="resolver">Span resolver.</param>
        /// <param name="node">Source syntax node.</param>
        protected override void ProcessDividers(IList<int> dividers, SpanResolver resolver, SyntaxNode node)
        {
            // The check only matters for the first call, because ChildNodes yields no null entries
            // during the recursion.
            if (node == null)
                return;

            // process node
            if (Repository.IsContentDivider(node, out TextSpan span))
            {
                FileLinePositionSpan lineSpan = resolver.GetLineSpan(span);
                dividers.Add(lineSpan.StartLinePosition.Line);
            }

            // process child nodes
            if (node.Kind() == SyntaxKind.FunctionBlock || node.Kind() == SyntaxKind.SubBlock)
                return;

            // Reaching here means the node is not a Function or Sub block. Method bodies are never
            // descended into, so nested content inside a method adds no dividers, while containers
            // such as classes and modules are searched depth first.
            foreach (SyntaxNode childNode in node.ChildNodes())
            {
                ProcessDividers(dividers, resolver, childNode);
            }
        }

        /// <summary>
        /// Processes outlining regions.
        /// </summary>
        /// <param name="ranges">List to which regions must be added.</param>
        /// <param name="resolver">Resolver.</param>
        /// <param name="node">Node to process.</param>
        /// <param name="level">Current level of processing.</param>
        protected override void OutlineRegions(IList<IRange> ranges, SpanResolver resolver, SyntaxNode node, int level)
        {
            // dividers and outlineTexts are parallel stacks of still-open #Region directives, and
            // index points at the top entry of both.
            IList<TextSpan> dividers = new List<TextSpan>();
            IList<string> outlineTexts = new List<string>();
            // An index of -1 means no region is open.
            int index = -1;
            string outlineText = "...";

            foreach (SyntaxTrivia trivia in node.DescendantTrivia())
            {
                // Each region directive pushes its span and caption and raises the level, so
                // regions nested inside it get deeper levels.
                if (trivia.IsKind(SyntaxKind.RegionDirectiveTrivia))
                {
                    index++;
                    level++;
                    dividers.Add(trivia.Span);
                    outlineText = GetOutlineText(trivia);
                    outlineTexts.Add(outlineText);
                }
                else if (trivia.IsKind(SyntaxKind.EndRegionDirectiveTrivia) && index >= 0 && index < dividers.Count)
                {
                    // The range runs from the start of the innermost open #Region to the end of
                    // this end directive; a region at offset 100 closed by a directive ending at
                    // 250 gives TextSpan(100, 150). The index guard skips an end directive with
                    // nothing open, and regions still open after the loop add no range.
                    TextSpan textSpan = new TextSpan(dividers[index].Start, trivia.Span.End - dividers[index].Start);
                    outlineText = outlineTexts[index];
                    // Both parallel entries are popped together so the next end directive pairs
                    // with the enclosing region.
                    dividers.RemoveAt(index);
                    outlineTexts.RemoveAt(index);
                    index--;
                    // The level is lowered before the range is added, so a region gets the level
                    // that was in effect before it opened; with level 0 passed in, an outer region
                    // gets 0 and a region nested in it gets 1.
                    level--;
                    FileLinePositionSpan lineSpan = resolver.GetLineSpan(textSpan);
                    // Points are built as (column, line), so X holds the character position and Y
                    // the line.
                    ranges.Add(new OutlineRange(new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                        new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line), level, outlineText));
                }
            }
        }

        private string GetOutlineText(SyntaxTrivia trivia)
        {
            // The keyword is matched in any case (VB writes #Region). Trimming happens before the
            // quotes are removed, so `#Region "Helpers"` becomes
            // Helpers while spaces inside the quotes are kept.
            string result = Regex.Replace(trivia.ToString(), "#region", string.Empty, RegexOptions.IgnoreCase).Trim().Replace("\"", string.Empty);

            // An empty caption falls back to the directive keyword, so the outline never shows a
            // blank label.
            if (result == string.Empty)
                result = "#region";

            return result;
        }

        /// <summary>
        /// The tokenizer class.
        /// </summary>
        public class VbTokenizer : Tokenizer
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="VbTokenizer"/> class.
            /// </summary>
            /// <param name="parser">Parser of this tokenizer.</param>
            public VbTokenizer(RoslynParser parser)
                : base(parser)
            {
            }
        }
    }
}

/*
 * Adds C# behaviour on top of RoslynParser: the C# repository and defaults, comments, and
 * #region/#endregion pairs as outline ranges.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    using SyntaxNode = Microsoft.CodeAnalysis.SyntaxNode;

    /// <summary>
    /// Represents a parser for C# language.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(RoslynParser), "Images.CsParser.Icon.bmp")]
    public class CsParser : RoslynParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CsParser"/> class.
        /// </summary>
        public CsParser()
            : this(CsSolution.DefaultSolution)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsParser"/> class.
        /// </summary>
        /// <param name="roslynSolution">Roslyn solution to use.</param>
        public CsParser(IRoslynSolution roslynSolution)
            : base(roslynSolution)
        {
        }

        public override void ResetOptions()
        {
            Options = ParserConsts.DefaultCsSyntaxOptions;
        }

        public override bool ShouldSerializeOptions()
        {
            return Options != ParserConsts.DefaultCsSyntaxOptions;
        }

        public override void ResetCodeCompletionChars()
        {
            CodeCompletionChars = ParserConsts.DefaultCsCodeCompletionChars.ToCharArray();
        }

        public override bool ShouldSerializeCodeCompletionChars()
        {
            return new string(CodeCompletionChars) != ParserConsts.DefaultCsCodeCompletionChars;
        }

        public override void ResetAutoIndentChars()
        {
            AutoIndentChars = ParserConsts.DefaultCsAutoIndentChars.ToCharArray();
        }

        public override bool ShouldSerializeAutoIndentChars()
        {
            return new string(AutoIndentChars) != ParserConsts.DefaultCsAutoIndentChars;
        }

        public override void ResetSmartFormatChars()
        {
            SmartFormatChars = ParserConsts.DefaultCsSmartFormatChars.ToCharArray();
        }

        public override bool ShouldSerializeSmartFormatChars()
        {
            return new string(SmartFormatChars) != ParserConsts.DefaultCsSmartFormatChars;
        }

        /// <summary>
        /// Creates a new code completion repository for this parser.
        /// </summary>
        public override ICodeCompletionRepository CreateRepository()
        {
            return new CsRepository(this, RoslynSolution, true)
            {
                ProjectName = ProjectName,
            };
        }

        public override string GetSingleLineComment()
        {
            return "//";
        }

        public override bool GetMultiLineComment(out string start, out string end)
        {
            start = "/*";
            end = "*/";
            return true;
        }

        protected override void InitLanguage()
        {
            Scheme.FileType = "cs";
            CaseSensitive = true;
        }

        /// <summary>
        /// Pairs #region and #endregion directives into outline ranges; a region nested in another gets the next level.
        /// </summary>
        protected override void OutlineRegions(IList<IRange> ranges, SpanResolver resolver, SyntaxNode node, int level)
        {
            var open = new Stack<RegionDirectiveTriviaSyntax>();
            foreach (var trivia in node.DescendantTrivia())
            {
                if (trivia.IsKind(SyntaxKind.RegionDirectiveTrivia))
                {
                    open.Push((RegionDirectiveTriviaSyntax)trivia.GetStructure());
                }
                else if (trivia.IsKind(SyntaxKind.EndRegionDirectiveTrivia) && open.Count > 0)
                {
                    var region = open.Pop();
                    var lineSpan = resolver.GetLineSpan(Microsoft.CodeAnalysis.Text.TextSpan.FromBounds(region.SpanStart, trivia.Span.End));
                    string text = region.EndOfDirectiveToken.LeadingTrivia.ToString().Trim();
                    ranges.Add(new OutlineRange(new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                        new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line), level + open.Count,
                        text.Length > 0 ? text : "#region"));
                }
            }
        }
    }
}

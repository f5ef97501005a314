/*
 * Colours the lines of a Roslyn parser from Roslyn's classification of its document
 * (Microsoft.CodeAnalysis.Classification.Classifier: syntactic and semantic, the same for C# and
 * Visual Basic). The whole document is classified after each reparse; a line asked for with
 * other text than the document holds is classified alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Classification;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// The tokenizer of the Roslyn parsers.
    /// </summary>
    public class Tokenizer
    {
        private readonly Dictionary<int, LineTokens> lines = new Dictionary<int, LineTokens>();
        private readonly object sync = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="Tokenizer"/> class.
        /// </summary>
        /// <param name="parser">Parser of this tokenizer.</param>
        public Tokenizer(RoslynParser parser)
        {
            Parser = parser;
        }

        public RoslynParser Parser { get; }

        /// <summary>
        /// Classifies the whole document.
        /// </summary>
        public virtual void Update(Document document)
        {
            var text = document.GetTextAsync().GetAwaiter().GetResult();
            var result = Classify(document, text);
            lock (sync)
            {
                lines.Clear();
                foreach (var line in result)
                    lines[line.Key] = line.Value;
            }
        }

        /// <summary>
        /// Gives the token of the line that starts at <paramref name="pos"/>: moves <paramref name="pos"/>
        /// past it and gives its length and style.
        /// </summary>
        public virtual void NextToken(int line, string str, ref int pos, ref int len, ref int style)
        {
            LineTokens tokens;
            lock (sync)
                lines.TryGetValue(line, out tokens);
            if (tokens == null || tokens.Text != str)
            {
                tokens = ClassifyLine(str);
                lock (sync)
                    lines[line] = tokens;
            }

            int start = pos;
            var token = tokens.Tokens.FirstOrDefault(x => x.End > start);
            if (token != null && token.Start <= start)
            {
                len = token.End - start;
                style = token.Style;
            }
            else
            {
                // Text no classification covers: whitespace (or a character Roslyn left unclassified).
                int end = token?.Start ?? str.Length;
                len = end - start;
                style = str.Substring(start, len).Trim().Length == 0 ? (int)SyntaxTextStyleID.Whitespace : (int)SyntaxTextStyleID.Idents;
            }

            pos = start + Math.Max(len, 1);
        }

        /// <summary>
        /// Gives the style of a Roslyn classification.
        /// </summary>
        protected virtual int GetStyle(string classification)
        {
            switch (classification)
            {
                case ClassificationTypeNames.Keyword:
                case ClassificationTypeNames.ControlKeyword:
                    return (int)SyntaxTextStyleID.Keyword;
                case ClassificationTypeNames.Comment:
                case ClassificationTypeNames.ExcludedCode:
                    return (int)SyntaxTextStyleID.Comment;
                case ClassificationTypeNames.NumericLiteral:
                    return (int)SyntaxTextStyleID.Number;
                case ClassificationTypeNames.StringLiteral:
                case ClassificationTypeNames.VerbatimStringLiteral:
                case ClassificationTypeNames.StringEscapeCharacter:
                    return (int)SyntaxTextStyleID.String;
                case ClassificationTypeNames.PreprocessorKeyword:
                case ClassificationTypeNames.PreprocessorText:
                    return (int)SyntaxTextStyleID.Directive;
                case ClassificationTypeNames.Punctuation:
                case ClassificationTypeNames.Operator:
                case ClassificationTypeNames.OperatorOverloaded:
                    return (int)SyntaxTextStyleID.Symbol;
                case ClassificationTypeNames.ClassName:
                case ClassificationTypeNames.RecordClassName:
                case ClassificationTypeNames.StructName:
                case ClassificationTypeNames.RecordStructName:
                case ClassificationTypeNames.InterfaceName:
                case ClassificationTypeNames.EnumName:
                case ClassificationTypeNames.DelegateName:
                case ClassificationTypeNames.ModuleName:
                case ClassificationTypeNames.TypeParameterName:
                    return RoslynParser.TypeNamesStyle;
                default:
                    if (classification.StartsWith("xml doc comment", StringComparison.Ordinal))
                        return (int)SyntaxTextStyleID.XmlComment;
                    if (classification.StartsWith("xml literal", StringComparison.Ordinal))
                        return (int)SyntaxTextStyleID.String;
                    return (int)SyntaxTextStyleID.Idents;
            }
        }

        private LineTokens ClassifyLine(string str)
        {
            var document = Parser.Repository.Document ?? Parser.Repository.SetText(Parser.FileName, string.Empty);
            var forked = document.WithText(SourceText.From(str));
            var result = Classify(forked, SourceText.From(str));
            return result.TryGetValue(0, out LineTokens tokens) ? tokens : new LineTokens(str);
        }

        private Dictionary<int, LineTokens> Classify(Document document, SourceText text)
        {
            var result = new Dictionary<int, LineTokens>();
            foreach (var line in text.Lines)
                result[line.LineNumber] = new LineTokens(text.ToString(line.Span));
            var spans = Classifier.GetClassifiedSpansAsync(document, new TextSpan(0, text.Length)).GetAwaiter().GetResult();
            foreach (var span in spans)
            {
                // Additive classifications (static symbol ...) only add to the span's own.
                if (ClassificationTypeNames.AdditiveTypeNames.Contains(span.ClassificationType))
                    continue;
                int style = GetStyle(span.ClassificationType);
                int first = text.Lines.GetLineFromPosition(span.TextSpan.Start).LineNumber;
                int last = text.Lines.GetLineFromPosition(span.TextSpan.End).LineNumber;
                for (int i = first; i <= last; i++)
                {
                    var line = text.Lines[i];
                    int start = Math.Max(span.TextSpan.Start, line.Start) - line.Start;
                    int end = Math.Min(span.TextSpan.End, line.End) - line.Start;
                    if (end > start)
                        result[i].Add(start, end, style);
                }
            }

            return result;
        }

        private class Token
        {
            public int Start;
            public int End;
            public int Style;
        }

        private class LineTokens
        {
            public LineTokens(string text)
            {
                Text = text;
            }

            public string Text { get; }

            public List<Token> Tokens { get; } = new List<Token>();

            // A later classification of the same span replaces the earlier one; one that only
            // partly overlaps a span already added is dropped.
            public void Add(int start, int end, int style)
            {
                Tokens.RemoveAll(x => x.Start == start && x.End == end);
                if (Tokens.Any(x => x.Start < end && start < x.End))
                    return;
                Tokens.Add(new Token { Start = start, End = end, Style = style });
                Tokens.Sort((a, b) => a.Start.CompareTo(b.Start));
            }
        }
    }
}

/*
 * A coloured span of one text line: its line, start column, length and style index. The
 * PowerShell tokenizer keeps these per line in a TokenList.
 */
namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    /// <summary>
    /// Represents a token with a style, located in a text line.
    /// </summary>
    public class LineToken
    {
        public LineToken(int line, int start, int len, int style)
        {
            Line = line;
            Start = start;
            Length = len;
            Style = style;
        }

        public int Line { get; set; }

        public int Start { get; set; }

        public int Length { get; set; }

        public int Style { get; set; }

        public LineToken Clone()
            => new LineToken(Line, Start, Length, Style);
    }
}

/*
 * The tokens of a whole document, one list of LineToken entries per line (null for a line without
 * tokens). GetTokens reads or creates a line's list; PositionChanged moves, stretches or shrinks the
 * stored tokens for an edit, so colours stay in place until the next parse replaces the list.
 */
using System;
using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    /// <summary>
    /// Represents the tokens of a text, each list item holding the tokens of one line.
    /// </summary>
    public class TokenList : List<IList<LineToken>>
    {
        public TokenList(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Gets the tokens of a line; with <paramref name="add"/> a missing list is created,
        /// otherwise null is returned for a line without tokens.
        /// </summary>
        public IList<LineToken> GetTokens(int index, bool add)
        {
            if (index < 0)
                return null;

            while (index >= Count)
                Add(null);

            IList<LineToken> tokens = this[index];
            if (tokens == null && add)
            {
                tokens = new List<LineToken>();
                this[index] = tokens;
            }

            return tokens;
        }

        /// <summary>
        /// Updates the tokens when text was inserted or deleted at x, y: deltaX characters and
        /// deltaY lines; ch is the character typed.
        /// </summary>
        public void PositionChanged(int x, int y, int deltaX, int deltaY, char ch)
        {
            if (y < 0 || x < 0)
                return;

            if (deltaY > 0)
            {
                // A split line: its tokens move down with the text after the caret.
                PositionChangedY(x, y, deltaY);
                PositionChangedX(x, y + deltaY, deltaX, ch);
            }
            else if (deltaY < 0)
            {
                // Joined lines: the lower line's tokens shift first, then are taken into line y.
                PositionChangedX(0, y - deltaY, deltaX, ch);
                PositionChangedY(x, y, deltaY);
            }
            else
            {
                PositionChangedX(x, y, deltaX, ch);
            }
        }

        private void PositionChangedY(int x, int y, int deltaY)
        {
            if (deltaY == 0 || y < 0 || y >= Count)
                return;

            if (deltaY > 0)
            {
                for (int i = 0; i < deltaY; i++)
                    Add(null);

                for (int i = Count - 1; i >= y + deltaY; i--)
                    this[i] = this[i - deltaY];

                for (int i = y + 1; i < y + deltaY; i++)
                    this[i] = null;

                // Line y keeps copies of the tokens before the caret; line y + deltaY holds the
                // original list, which PositionChangedX then shifts.
                this[y] = CopyNextTokens(y, x);
            }
            else
            {
                // Line y takes the joined line's tokens from the caret on; the lines below move up
                // by -deltaY and as many entries go from the end.
                if (y - deltaY < Count)
                    this[y] = CopyPrevTokens(this[y], y - deltaY, x);
                for (int i = y + 1; i < Count + deltaY; i++)
                    this[i] = this[i - deltaY];

                int keep = Math.Max(Count + deltaY, y + 1);
                RemoveRange(keep, Count - keep);
            }
        }

        private void PositionChangedX(int x, int y, int deltaX, char ch)
        {
            if (deltaX == 0 || y < 0 || y >= Count || this[y] == null)
                return;

            foreach (LineToken token in this[y])
            {
                if (token.Start >= x)
                {
                    // Tokens at or after the caret move with the text.
                    token.Start = Math.Max(token.Start + deltaX, 0);
                }
                else if (deltaX < 0 && token.Start >= x + deltaX)
                {
                    // A token starting inside the deleted range shrinks.
                    token.Length = Resize(token, deltaX);
                }
                else if ((token.Start + (long)token.Length >= x && deltaX > 0) || (token.Start + (long)token.Length > x && deltaX < 0))
                {
                    // A token spanning the caret grows or shrinks; typing a stop char right at its
                    // end does not extend it.
                    if (token.Start + (long)token.Length != x || deltaX <= 0 || !IsStopChar(ch))
                        token.Length = Resize(token, deltaX);
                }

                // A token running to the end of its line (multi-line tokens) keeps Start + Length
                // within int range.
                token.Length = Math.Min(token.Length, int.MaxValue - token.Start);
            }
        }

        private static int Resize(LineToken token, int delta)
            => token.Length >= int.MaxValue - token.Start ? token.Length : (int)Math.Max(Math.Min((long)token.Length + delta, int.MaxValue), 0);

        private IList<LineToken> CopyNextTokens(int index, int start)
        {
            if (this[index] == null)
                return null;

            IList<LineToken> lineTokens = new List<LineToken>();
            foreach (LineToken token in this[index])
            {
                if (token.Start <= start)
                    lineTokens.Add(token.Clone());
            }

            return lineTokens;
        }

        private IList<LineToken> CopyPrevTokens(IList<LineToken> tokens, int index, int start)
        {
            IList<LineToken> lineTokens = tokens ?? (this[index] != null ? new List<LineToken>() : null);
            if (lineTokens != null && this[index] != null)
            {
                foreach (LineToken token in this[index])
                {
                    if (token.Start >= start)
                        lineTokens.Add(token.Clone());
                }
            }

            return lineTokens;
        }

        private static bool IsStopChar(char ch)
            => ch != (char)0 && (char.IsPunctuation(ch) || char.IsSeparator(ch));
    }
}

/*
 * Turns PowerShell parser tokens into per-line coloured spans and paints them into the editor's
 * colour buffer. A full parse maps each token kind to a style index and splits multi-line extents
 * into one span per line, filling a TokenList that then replaces the old one whole. ParseText
 * reads the list line by line and paints Symbols over Tokens. An update counter marks a parse in
 * progress, and ReparseSyntax does nothing while it is above zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Language;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    public class PowerShellTokenizer : IUpdate
    {
        private bool initialized;
        private TokenList symbols = new TokenList(0);
        private TokenList tokens = new TokenList(0);
        private int updateCount;
        private SyntaxParser parser;

        public PowerShellTokenizer(SyntaxParser parser)
        {
            this.parser = parser;
        }

        public virtual TokenList Tokens
        {
            get => tokens;
            set
            {
                tokens = value;
                initialized = true;
            }
        }

        public virtual TokenList Symbols
        {
            get => symbols;
            set
            {
                symbols = value;
                initialized = true;
            }
        }

        public bool Initialized => initialized;

        public int UpdateCount => updateCount;

        public void ParseText(int line, ref StringItemInfo[] colorData)
        {
            for (int i = 0; i < colorData.Length; i++)
            {
                // The whole buffer is cleared first, so characters that no token covers end up
                // unstyled.
                colorData[i].Data = 0;
                colorData[i].TextStyle = 0;
            }

            if (tokens == null)
                return;

            var list = tokens.GetTokens(line, false);
            if (list != null)
            {
                int maxCount = colorData.Length;
                foreach (LineToken lexeme in list)
                {
                    // Data holds style + 1, which keeps 0 for unstyled, and spans are clipped to
                    // the buffer: a token at column 8 with length 5 in a 10-character buffer
                    // colours only columns 8 and 9.
                    for (int i = lexeme.Start; i < Math.Min(maxCount, lexeme.Start + lexeme.Length); i++)
                        colorData[i].Data = (byte)(lexeme.Style + 1);
                }
            }

            if (symbols != null)
            {
                // Symbols are applied after tokens, so where both cover a character, the symbol
                // style wins.
                list = symbols.GetTokens(line, false);
                if (list != null)
                {
                    int maxCount = colorData.Length;
                    foreach (LineToken lexeme in list)
                    {
                        for (int i = lexeme.Start; i < Math.Min(maxCount, lexeme.Start + lexeme.Length); i++)
                            colorData[i].Data = (byte)(lexeme.Style + 1);
                    }
                }
            }
        }

        public void ReparseSyntax(string text)
        {
            // This is skipped while another parse holds the update counter, a counter that
            // ParseText also checks before calling here.
            if (updateCount > 0)
                return;

            BeginUpdate();
            try
            {
                // The local tokens array hides the field of the same name; the field changes only
                // through the Tokens setter below.
                ScriptBlockAst block = System.Management.Automation.Language.Parser.ParseInput(text, out Token[] tokens, out _);
                if (tokens.Length == 0)
                    return;
                // The list is sized by the script's last line number, taken from the parsed
                // extent.
                var list = new TokenList(block.Extent.EndLineNumber);
                AddSyntaxTokens(list, tokens.ToList());

                Tokens = list;
            }
            finally
            {
                EndUpdate();
            }
        }

        public virtual Task<TokenList> GetTokensAsync(ScriptBlockAst block, Token[] parseTokens, CancellationToken cancellationToken)
        {
            // The token only prevents the task from starting if it is already cancelled; GetTokens
            // itself never checks it, so callers check again afterwards.
            return Task.Run(() => GetTokens(block, parseTokens), cancellationToken);
        }

        public virtual TokenList GetTokens(ScriptBlockAst block, Token[] parseTokens)
        {
            var list = new TokenList(block.Extent.EndLineNumber);
            AddSyntaxTokens(list, parseTokens.ToList());

            return list;
        }

        public void PositionChanged(int x, int y, int deltaX, int deltaY, char ch)
        {
            if (tokens is not null)
            {
                // Each list is locked while its spans shift for an edit at x, y by the given
                // deltas.
                lock (tokens)
                {
                    tokens.PositionChanged(x, y, deltaX, deltaY, ch);
                }
            }

            if (symbols is not null)
            {
                lock (symbols)
                {
                    symbols.PositionChanged(x, y, deltaX, deltaY, ch);
                }
            }
        }

        public int BeginUpdate()
        {
            updateCount++;
            return updateCount;
        }

        public int EndUpdate()
        {
            updateCount--;
            // Update runs only when the outermost EndUpdate brings the count back to zero.
            if (updateCount == 0)
                Update();
            return updateCount;
        }

        public int DisableUpdate()
        {
            // This raises the same counter as BeginUpdate, but EnableUpdate lowers it again
            // without calling Update.
            updateCount++;
            return updateCount;
        }

        public int EnableUpdate()
        {
            updateCount--;
            return updateCount;
        }

        public void Update()
        {
        }

        protected virtual int GetSyntaxToken(Token parseToken)
        {
            // Returns a style index for each token kind: keywords share the index that dynamic
            // keywords use, all string forms and generic tokens share one index, and unlisted
            // kinds fall back to 6.
            switch (parseToken.Kind)
            {
            case TokenKind.Comment:
                return 3;

            case TokenKind.Variable:
            case TokenKind.Identifier:
                return 0;

            case TokenKind.DynamicKeyword:
                return 2;

            case TokenKind.Number:
                return 1;

            case TokenKind.Parameter:
                return 8;

            case TokenKind.Generic:
            case TokenKind.StringLiteral:
            case TokenKind.StringExpandable:
            case TokenKind.HereStringLiteral:
            case TokenKind.HereStringExpandable:
                return 7;

            case TokenKind.Begin:
            case TokenKind.Break:
            case TokenKind.Catch:
            case TokenKind.Class:
            case TokenKind.Continue:
            case TokenKind.Data:
            case TokenKind.Define:
            case TokenKind.Do:
            case TokenKind.Dynamicparam:
            case TokenKind.Else:
            case TokenKind.ElseIf:
            case TokenKind.End:
            case TokenKind.Exit:
            case TokenKind.Filter:
            case TokenKind.Finally:
            case TokenKind.For:
            case TokenKind.Foreach:
            case TokenKind.From:
            case TokenKind.Function:
            case TokenKind.If:
            case TokenKind.In:
            case TokenKind.Param:
            case TokenKind.Process:
            case TokenKind.Return:
            case TokenKind.Switch:
            case TokenKind.Throw:
            case TokenKind.Trap:
            case TokenKind.Try:
            case TokenKind.Until:
            case TokenKind.Using:
            case TokenKind.Var:
            case TokenKind.While:
            case TokenKind.Workflow:
            case TokenKind.Parallel:
            case TokenKind.InlineScript:
                return 2;

            default:
                return 6;
            }
        }

        protected void AddSyntaxToken(TokenList tokens, IScriptExtent extent, int style)
        {
            for (int i = extent.StartLineNumber - 1; i <= extent.EndLineNumber - 1; i++)
            {
                var line = tokens.GetTokens(i, true);
                int start = i == extent.StartLineNumber - 1 ? extent.StartColumnNumber - 1 : 0;
                int end = i == extent.EndLineNumber - 1 ? extent.EndColumnNumber - 1 : int.MaxValue;
                // An empty span, such as a token that ends at column 1 of its last line, is not
                // added.
                if (end > start)
                    line.Add(new LineToken(i, start, end - start, style));
            }
        }

        protected virtual void AddSyntaxToken(
            TokenList tokens,
            Token parseToken)
        {
            int style = GetSyntaxToken(parseToken);
            // An override that returns a negative index leaves the token unstyled.
            if (style >= 0)
                AddSyntaxToken(tokens, parseToken.Extent, style);
        }

        protected virtual void AddSyntaxTokens(TokenList tokens, IEnumerable<Token> parseTokens)
        {
            foreach (Token parseToken in parseTokens)
                AddSyntaxToken(tokens, parseToken);
        }
    }
}

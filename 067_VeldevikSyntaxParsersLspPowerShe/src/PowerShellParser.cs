/*
 * Colours PowerShell scripts locally with the PowerShell parser, while the base LSP parser handles
 * server features such as folding and completion. A reparse request starts ReparseTextAsync, which
 * parses the whole text, builds a token list on the thread pool, hands it to the tokenizer and
 * then notifies the editor. The per-line colour callback ParseText only reads that list. The
 * tokenizer's update counter is the state the two paths share: while an asynchronous parse holds
 * it, ParseText will not start a synchronous one.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Management.Automation.Language;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(PowerShellParser), @"Images.PowerShellParser.Icon.bmp")]
    [DesignerCategory("Code")]
    public class PowerShellParser : LspParser
    {
        /// <summary>
        /// ResetOptions restores these flags and ShouldSerializeOptions compares against them, so
        /// changing this static field also changes what counts as the default.
        /// </summary>
        public static SyntaxOptions DefaultPowerShellSyntaxOptions = (SyntaxOptions)6253;

        public static string DefaultPowerShellCodeCompletionChars = ".";
        public static string DefaultPowerShellDelimiters = ";.,:'\"{}[]()?!@$%^&*-+=|\\/<>";
        /// <summary>
        /// Holds the source for the most recent parse; StopParsing cancels it, and each
        /// ReparseTextAsync call replaces it.
        /// </summary>
        private CancellationTokenSource parseTokenSource;

        private PowerShellTokenizer tokenizer;

        public PowerShellParser()
            : this(null)
        {
        }

        public PowerShellParser(IContainer? container)
            : base(container)
        {
            tokenizer = CreateTokenizer();
            Delimiters = DefaultPowerShellDelimiters.ToCharArray();
            Options = DefaultPowerShellSyntaxOptions;
            CodeCompletionChars = DefaultPowerShellCodeCompletionChars.ToCharArray();
        }

        public PowerShellWorkspace Workspace => (PowerShellWorkspace)base.Workspace;

        [Browsable(false)]
        public PowerShellRepository Repository => CompletionRepository as PowerShellRepository;

        public override bool CaseSensitive => false;

        public override SymbolLocation FindDeclaration(Point position) => null;

        public override void StopParsing()
        {
            base.StopParsing();
            parseTokenSource?.Cancel();
        }

        public override void ReparseText()
            => ReparseText(false, 0, int.MaxValue);

        /// <summary>
        /// The thread and range arguments are ignored: every request reparses the whole document
        /// asynchronously, and the returned task is not awaited.
        /// </summary>
        public override void ReparseText(bool useThread, int first, int last)
            => ReparseTextAsync();

        public override int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
        {
            // If no token list has been set and no update is running, a synchronous parse fills
            // one, so the first paint has colours before any asynchronous parse finishes.
            if (Strings != null && !tokenizer.Initialized && tokenizer.UpdateCount == 0)
                ReparseSyntax();
            tokenizer.ParseText(line, ref colorData);
            // The state passes through unchanged because colours come from a whole-document token
            // list, not from state carried from line to line.
            return state;
        }

        public virtual async Task ParseSyntaxAsync(CancellationToken cancellationToken)
        {
            if (Strings == null || string.IsNullOrEmpty(Strings.Text))
                return;

            // Raising the update count first keeps ParseText from starting a synchronous parse
            // while this one runs, and the finally block lowers it again even on cancellation or
            // error.
            tokenizer.BeginUpdate();
            try
            {
                ScriptBlockAst block = System.Management.Automation.Language.Parser.ParseInput(Strings.Text, out Token[] tokens, out _);
                cancellationToken.ThrowIfCancellationRequested();

                // When the parse yields no tokens, the existing list is kept.
                if (tokens.Length == 0)
                    return;

                // Because of ConfigureAwait(false), the list may be assigned and EndUpdate called
                // on a thread-pool thread.
                TokenList list = await tokenizer.GetTokensAsync(block, tokens, cancellationToken)
                    .ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                tokenizer.Tokens = list;
            }
            finally
            {
                tokenizer.EndUpdate();
            }
        }

        public override void PositionChanged(int x, int y, int deltaX, int deltaY)
        {
            base.PositionChanged(x, y, deltaX, deltaY);
            tokenizer.PositionChanged(x, y, deltaX, deltaY, GetCurrentChar(x, y));
        }

        public override ICodeCompletionRepository? CreateRepository()
            => new PowerShellRepository(this, SyntaxTree);

        public override bool IsCodeCompletionChar(char ch, byte style, ref int interval)
        {
            bool result = base.IsCodeCompletionChar(ch, style, ref interval);
            if (result)
            {
                switch (GetCompletionType(ch))
                {
                case CodeCompletionType.ListMembers:
                case CodeCompletionType.ParameterInfo:
                case CodeCompletionType.QuickInfo:
                case CodeCompletionType.TabSelectList:
                    // Only for these completion types is the delay replaced with the default;
                    // other types keep the interval the base set.
                    interval = ParserConsts.DefaultCodeCompletionDelay;
                    break;
                }
            }

            return result;
        }

        public override void ResetOptions()
        {
            Options = DefaultPowerShellSyntaxOptions;
        }

        public override bool ShouldSerializeOptions()
        {
            return Options != DefaultPowerShellSyntaxOptions;
        }

        public override void ResetCodeCompletionChars()
        {
            CodeCompletionChars = DefaultPowerShellCodeCompletionChars.ToCharArray();
        }

        public override bool ShouldSerializeCodeCompletionChars()
        {
            return new string(CodeCompletionChars) != DefaultPowerShellCodeCompletionChars;
        }

        protected override IOutlineRange LspFoldingRangeToOutlineRange(FoldingRange value)
        {
            var result = base.LspFoldingRangeToOutlineRange(value);

            // Each folding range's end moves one line down, so a range ending at Y 10 now ends at
            // Y 11.
            result.EndPoint = new Point(result.EndPoint.X, result.EndPoint.Y + 1);

            return result;
        }

        protected override string GetDocumentText()
        {
            string text = base.GetDocumentText();

            // Each CRLF pair becomes a single LF, so two lines joined by CRLF reach the server
            // joined by one LF.
            return text.Replace("\r\n", "\n");
        }

        protected char GetCurrentChar(int x, int y)
        {
            if (Strings != null && y >= 0 && y < Strings.Count)
            {
                var str = Strings[y];
                if (x >= 0 && x < str.Length)
                {
                    return str[x];
                }
            }

            // A position outside the text, or a null Strings, yields the null character.
            return '\0';
        }

        protected void ReparseSyntax()
        {
            if (Strings == null || string.IsNullOrEmpty(Strings.Text))
                return;

            tokenizer.ReparseSyntax(Strings.Text);
        }

        protected virtual PowerShellTokenizer CreateTokenizer() => new PowerShellTokenizer(this);

        protected async Task ReparseTextAsync()
        {
            parseTokenSource?.Cancel();
            parseTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = parseTokenSource.Token;
            try
            {
                await ParseSyntaxAsync(cancellationToken);

                // The editor is told to repaint the full line range only when highlighting is on;
                // OnTextParsed runs either way unless the parse was cancelled.
                if (Options.HasFlag(SyntaxOptions.Highlight))
                    Notify(new SyntaxParserEventArgs(true, true, 0, int.MaxValue));
                OnTextParsed();
            }
            catch (OperationCanceledException)
            {
            }
        }

        protected override void InitLanguage()
        {
            Scheme.FileType = "ps";
        }

        protected override void InitLexer()
        {
            base.InitLexer();
            InitDefaultStyles();
        }

        protected override LspWorkspace CreateWorkspace()
            => new PowerShellWorkspace();
    }
}

using System;
using System.Drawing;

namespace Veldevik.Syntax
{
    /// <summary>
    /// What a syntax parser does besides colouring.
    /// </summary>
    [Flags]
    public enum SyntaxOptions
    {
        None = 0,
        Outline = 1,
        SmartIndent = 2,
        CodeCompletion = 4,
        ReportErrors = 8,
        HighlightReferences = 16,
        StructureGuideLines = 32,
        IndentationBasedFolding = 64,
        NotifyOnParse = 128,
        EnableBraceCompletion = 256,
        SimpleTextParser = 512,
        NoReparseEvents = 1024,
        Highlight = HighlightReferences,
        CodeOutlining = Outline,
        PythonParserOptions = Outline | SmartIndent | CodeCompletion | ReportErrors | HighlightReferences | StructureGuideLines,
        Default = Outline | SmartIndent | CodeCompletion,
    }

    /// <summary>
    /// Why a parser is asked to prepare (see SyntaxParser.Prepare).
    /// </summary>
    public enum PrepareReason
    {
        None,
        Direct,
        Initial,
        Parse,
        Source,
        SetStrings,
        SetProperty,
        FileName,
        FileLoaded,
        FileSave,
        Subparser,
        Undo,
        Redo,
        RepeatAction,
        RepeatReplace,
    }

    /// <summary>
    /// Constants of the syntax parsers: attribute names, markup tags, default colours.
    /// </summary>
    public static class SyntaxConsts
    {
        /// <summary>Marks where the caret goes in inserted text.</summary>
        public const char DefaultCaretSymbol = '|';

        /// <summary>Marks where the caret goes in inserted text, selecting what follows.</summary>
        public const char DefaultCaretAndSelectSymbol = '^';

        public const string DefaultBrTag = "<br>";
        public const string DefaultBoldTag = "<b>";
        public const string DefaultBoldEndTag = "</b>";

        /// <summary>Attribute names the parsers put on nodes.</summary>
        public const string BlockScope = "Block Scope";
        public const string DeclarationScope = "Declaration Scope";
        public const string DefinitionScope = "Definition Scope";
        public const string DefinitionScopeEnd = "Definition Scope End";
        public const string DefinitionScopeEndExpected = "Definition Scope End Expected";
        public const string SuppressReparsingScope = "Suppress Reparsing Scope";
        public const string CloseTagExpectedAttribute = "Close Tag Expected";
        public const string OutlineText = "...";

        /// <summary>Delay in milliseconds before code completion shows.</summary>
        public const int DefaultCompletionDelay = 500;

        public const string DefaultHtmlCodeCompletionChars = "<.&/ ";
        public const SyntaxOptions DefaultHtmlSyntaxOptions = SyntaxOptions.Outline | SyntaxOptions.SmartIndent | SyntaxOptions.CodeCompletion;

        public static readonly Color DefaultReswordForeColor = Color.Blue;
        public static readonly Color DefaultCommentsForeColor = Color.Green;
        public static readonly Color DefaultXmlCommentsForeColor = Color.Gray;
        public static readonly Color DefaultStringsForeColor = Color.Maroon;
        public static readonly Color DefaultNumbersForeColor = Color.Red;
        public static readonly Color DefaultSymbolForeColor = Color.Gray;
        public static readonly Color DefaultIndentsForeColor = Color.Black;
        public static readonly Color DefaultDirectivesForeColor = Color.Blue;
        public static readonly Color DefaultHtmlParamsForeColor = Color.Red;
        public static readonly Color DefaultSyntaxErrorsForeColor = Color.Red;
        public static readonly Color DefaultCodeSnippetBackColor = Color.FromArgb(0xE0, 0xE0, 0xE0);
        public static readonly Color DefaultMethodForeColor = Color.DarkCyan;
        public static readonly Color DefaultKnownTypesColor = Color.Teal;
        public static readonly Color DefaultTransparentColor = Color.Fuchsia;
    }

    /// <summary>
    /// Defaults of the parsers' settings.
    /// </summary>
    public static class ParserConsts
    {
        /// <summary>Delay in milliseconds before text is reparsed after a change.</summary>
        public const int DefaultSyntaxInterval = 100;

        /// <summary>Delay in milliseconds before code completion shows.</summary>
        public const int DefaultCodeCompletionDelay = SyntaxConsts.DefaultCompletionDelay;

        public const string DefaultVbCodeCompletionChars = ".( ";
        public const string DefaultVbSmartFormatChars = "\n";
        public const string DefaultVbAutoIndentChars = "";
        public const SyntaxOptions DefaultVbSyntaxOptions = SyntaxOptions.Outline | SyntaxOptions.SmartIndent | SyntaxOptions.CodeCompletion | SyntaxOptions.ReportErrors;
        public const string DefaultCsCodeCompletionChars = ".(,";
        public const string DefaultCsSmartFormatChars = "};";
        public const string DefaultCsAutoIndentChars = "{";
        public const SyntaxOptions DefaultCsSyntaxOptions = SyntaxOptions.Outline | SyntaxOptions.SmartIndent | SyntaxOptions.CodeCompletion | SyntaxOptions.ReportErrors;
    }

    /// <summary>
    /// Raised when a parser has parsed: whether it ran off the main thread, whether the whole text
    /// was parsed, and which lines changed.
    /// </summary>
    public class SyntaxParserEventArgs : EventArgs
    {
        public SyntaxParserEventArgs(bool isAsync, bool isFull = false, int first = -1, int last = -1)
        {
            IsAsync = isAsync;
            IsFull = isFull;
            First = first;
            Last = last;
        }

        public bool IsAsync { get; }

        public bool IsFull { get; }

        public int First { get; }

        public int Last { get; }
    }

    public delegate void SyntaxParserEventHandler(object sender, SyntaxParserEventArgs e);
}

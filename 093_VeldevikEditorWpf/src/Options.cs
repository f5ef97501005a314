using System;

namespace Veldevik.Editor.Wpf
{
    [Flags]
    public enum SearchOptions
    {
        None = 0,
        CaseSensitive = 1,
        WholeWordsOnly = 2,
        BackwardSearch = 4,
        EntireScope = 8,
    }

    /// <summary>How the caret moves.</summary>
    [Flags]
    public enum NavigateOptions
    {
        None = 0,
        /// <summary>Left at a line's start goes to the end of the line above; Right at its end to the next line's start.</summary>
        BeyondEol = 1,
        /// <summary>Home goes to the first non-blank character first.</summary>
        SmartHome = 2,
        /// <summary>Up and Down keep the column where they started.</summary>
        KeepCaretColumn = 4,
        Default = BeyondEol | SmartHome | KeepCaretColumn,
    }

    /// <summary>How the selection behaves.</summary>
    [Flags]
    public enum SelectionOptions
    {
        None = 0,
        /// <summary>Typing replaces the selection (else the selection is cleared and the text inserted at the caret).</summary>
        OverwriteBlocks = 1,
        /// <summary>A double click selects a word.</summary>
        WordSelect = 2,
        /// <summary>A click in the gutter selects the line.</summary>
        SelectLineOnGutterClick = 4,
        Default = OverwriteBlocks | WordSelect | SelectLineOnGutterClick,
    }

    /// <summary>Lines drawn between parts of the text.</summary>
    [Flags]
    public enum SeparatorOptions
    {
        None = 0,
        /// <summary>A line under each line of the text.</summary>
        SeparateLines = 1,
        /// <summary>A line above the first line of each outlined range.</summary>
        SeparateContent = 2,
    }
}

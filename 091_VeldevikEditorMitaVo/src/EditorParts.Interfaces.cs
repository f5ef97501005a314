/*
 * The parts of the editor as hosts see them (the MAUI SyntaxEditView forwards to them): one
 * interface a part, the event delegates and their data, and the option flags. The parts keep their
 * state; the toolkit draws nothing, so the colours and sizes here are only kept.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax.CodeCompletion;
using Color = Veldevik.Drawing.Color;

namespace Veldevik.Common
{
    public enum EditBorderStyle
    {
        None,
        Fixed3D,
        FixedSingle,
    }
}

namespace Veldevik.Editor.TextSource
{
    /// <summary>The lines of an editor's text, as an editor exposes them.</summary>
    public interface ITextStrings : ISyntaxStrings
    {
    }
}

namespace Veldevik.Editor
{
    public interface ISyntaxEdit
    {
        ITextSource Source { get; set; }

        string Text { get; set; }

        Point Position { get; set; }

        bool ReadOnly { get; set; }
    }

    /// <summary>What the search and replace dialogs search in.</summary>
    public interface ISearch
    {
        SearchOptions SearchOptions { get; set; }

        bool Find(string text, SearchOptions options, System.Text.RegularExpressions.Regex regex);

        void ShowNotFound(string text);
    }

    [Flags]
    public enum SelectionOptions
    {
        None = 0,
        SelectKeyboard = 1,
        OverwriteMode = 2,
    }

    public enum SelectionState
    {
        None,
        Changing,
    }

    public interface ISelection
    {
        event EventHandler SelectionChanged;

        SelectionOptions Options { get; set; }

        SelectionState SelectionState { get; set; }

        Color BackColor { get; set; }

        Color ForeColor { get; set; }

        Color InActiveBackColor { get; set; }

        Color InActiveForeColor { get; set; }

        bool IsEmpty { get; }

        Point SelectionStart { get; }

        Point SelectionEnd { get; }

        string SelectedText { get; }

        int SelectionLength { get; set; }

        void Select(Point start, Point end);

        void SelectLine();

        void SelectWord();

        void SelectAll();

        void Clear();

        void InsertText(string text);
    }

    public interface IGutter
    {
        event EventHandler Click;

        GutterOptions Options { get; set; }

        bool Visible { get; set; }

        int Width { get; set; }

        int TotalWidth { get; }

        Color BrushColor { get; set; }

        Color PenColor { get; set; }

        Color UserMarginBackColor { get; set; }

        Color UserMarginForeColor { get; set; }
    }

    public interface IScrolling
    {
        ScrollingOptions Options { get; set; }

        int TopLine { get; set; }

        int LeftPos { get; set; }

        void DoHorizontalScroll(MitaVo.ScrollEventType type, int position);
    }

    public interface IOutlining
    {
        bool AllowOutlining { get; set; }
    }

    public interface IEditLineStyles : IList<EditLineStyle>
    {
    }

    public interface IMinimap
    {
        bool Visible { get; set; }
    }

    /// <summary>The minimap beside the text; <see cref="AllowVisible"/> says whether any may be shown.</summary>
    public class Minimap : IMinimap
    {
        private bool visible;

        public static bool AllowVisible { get; set; } = true;

        public bool Visible
        {
            get { return visible && AllowVisible; }
            set { visible = value; }
        }
    }

    public interface IMargin
    {
        bool Visible { get; set; }

        int Position { get; set; }
    }

    public class Margin : IMargin
    {
        public bool Visible { get; set; }

        public int Position { get; set; } = 80;
    }

    public interface IEditSyntaxPaint
    {
        Color ReadonlyBackColor { get; set; }

        Color ReadonlyForeColor { get; set; }
    }

    public class EditSyntaxPaint : IEditSyntaxPaint
    {
        public Color ReadonlyBackColor { get; set; }

        public Color ReadonlyForeColor { get; set; }
    }

    public interface IKeyList
    {
    }

    public interface IMacroKeyList
    {
    }

    public interface IPrinting
    {
    }

    public interface IWhiteSpace
    {
        bool Visible { get; set; }
    }

    public interface ILineSeparator
    {
    }

    public interface IEditBraceMatching
    {
    }

    public interface IEditHyperText
    {
        bool HighlightUrls { get; set; }
    }

    public interface IEditSpelling
    {
        bool CheckSpelling { get; set; }
    }

    public interface IEditPages
    {
    }

    public interface IEventHandlers
    {
    }

    /// <summary>The lines as shown (one a text line: nothing is wrapped on screen).</summary>
    public interface IDisplayStrings
    {
        int Count { get; }
    }

    /// <summary>The plain parts that only keep their options.</summary>
    internal class EditPart : IKeyList, IMacroKeyList, IPrinting, IWhiteSpace, ILineSeparator, IEditBraceMatching, IEditHyperText, IEditSpelling, IEditPages, IEventHandlers
    {
        public bool Visible { get; set; }

        public bool HighlightUrls { get; set; }

        public bool CheckSpelling { get; set; }
    }

    [Flags]
    public enum NavigateOptions
    {
        None = 0,
        BeyondEol = 1,
        BeyondEof = 2,
        NavigateKeyboard = 4,
        NavigateMouse = 8,
    }

    [Flags]
    public enum IndentOptions
    {
        None = 0,
        AutoIndent = 1,
        SmartIndent = 2,
    }

    [Flags]
    public enum SearchOptions
    {
        None = 0,
        CaseSensitive = 1,
        WholeWord = 2,
        Regex = 4,
        Selected = 8,
        SearchUp = 16,
        Replace = 32,
        Once = 64,
    }

    /// <summary>The search options the search dialogs start from.</summary>
    public static class SearchSettings
    {
        public static SearchOptions SearchOptions { get; set; }
    }

    public delegate void NotifyEvent(object sender, NotifyEventArgs e);

    public delegate void DrawHeaderEvent(object sender, DrawHeaderEventArgs e);

    public delegate void UrlJumpEvent(object sender, UrlJumpEventArgs e);

    public delegate void HyperTextEvent(object sender, HyperTextEventArgs e);

    public delegate void DrawUserMarginEvent(object sender, DrawUserMarginEventArgs e);

    public delegate void WordSpellEvent(object sender, WordSpellEventArgs e);

    public delegate void UndoEvent(object sender, UndoEventArgs e);

    public delegate void PromptOnReplaceEvent(object sender, PromptReplaceEventArgs e);

    public delegate void CustomDrawEvent(object sender, CustomDrawEventArgs e);

    public delegate void CodeCompletionEvent(object sender, CodeCompletionArgs e);

    public delegate void CodeSnippetEvent(object sender, CodeSnippetEventArgs e);

    public delegate void AutoCorrectEvent(object sender, AutoCorrectEventArgs e);

    public class SourceChangedEventArgs : EventArgs
    {
        public SourceChangedEventArgs(ITextSource oldSource, ITextSource newSource)
        {
            OldSource = oldSource;
            NewSource = newSource;
        }

        public ITextSource OldSource { get; }

        public ITextSource NewSource { get; }
    }

    public class UndoEventArgs : EventArgs
    {
        public UndoEventArgs(UpdateReason reason)
        {
            Reason = reason;
        }

        /// <summary><see cref="UpdateReason.Undo"/> or <see cref="UpdateReason.Redo"/>.</summary>
        public UpdateReason Reason { get; }
    }

    public class PromptReplaceEventArgs : EventArgs
    {
        public PromptReplaceEventArgs(string text, Point position)
        {
            Text = text;
            Position = position;
        }

        public string Text { get; }

        public Point Position { get; }

        /// <summary>Yes replaces this occurrence, No skips it, Cancel stops.</summary>
        public MitaVo.DialogResult Result { get; set; } = MitaVo.DialogResult.Yes;
    }

    public class DrawHeaderEventArgs : EventArgs
    {
    }

    public class UrlJumpEventArgs : EventArgs
    {
    }

    public class HyperTextEventArgs : EventArgs
    {
    }

    public class DrawUserMarginEventArgs : EventArgs
    {
    }

    public class WordSpellEventArgs : EventArgs
    {
    }

    public class CustomDrawEventArgs : EventArgs
    {
    }

    public class CodeSnippetEventArgs : EventArgs
    {
    }

    public class AutoCorrectEventArgs : EventArgs
    {
    }
}

namespace Veldevik.Editor.CodeCompletion
{
    public enum CodeCompletionMode
    {
        Popup,
        Inline,
    }

    public interface ICodeCompletionBox
    {
    }

    public interface ICodeCompletionButton
    {
    }

    public interface ICodeCompletionHint
    {
    }
}

namespace Veldevik.Editor.Dialogs
{
    public interface IGotoLineDialog
    {
        event MitaVo.HelpEventHandler HelpRequested;

        Veldevik.Drawing.Font Font { get; set; }

        bool UseAsync { get; }

        MitaVo.DialogResult Execute(object sender, int lines, ref int line);

        MitaVo.DialogResult Execute(object sender, int lines, ref int line, MitaVo.IWin32Window owner);

        void ExecuteAsync(object sender, int lines, int line, MitaVo.IWin32Window owner, Action<int> onApply);
    }

    public interface ISearchDialog
    {
        MitaVo.DialogResult Execute(ISearch search, bool isModal, bool isReplace);

        void DoneSearch(ISearch search);
    }

    public enum SearchDialogAppearance
    {
        Default,
        Popup,
    }

    /// <summary>
    /// A search dialog with no window of its own: a host shows its own in <see cref="Execute"/>.
    /// </summary>
    public class PlessSearchDialog : ISearchDialog
    {
        public ISearch Search { get; private set; }

        public virtual MitaVo.DialogResult Execute(ISearch search, bool isModal, bool isReplace)
        {
            Search = search;
            return MitaVo.DialogResult.Cancel;
        }

        public virtual void DoneSearch(ISearch search)
        {
            Search = null;
        }
    }
}

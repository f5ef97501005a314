/*
 * The text an editor shows: its lines, the caret position, undo and redo, the modified flag,
 * the lexer states carried from line to line (so a line is coloured from the state the line
 * before it ends in) and the line styles. Every change goes through Replace, which records one
 * undo step, drops the lexer states from the first changed line on, shifts the line styles and
 * raises StateChanged.
 * 093 (Veldevik.Editor.Wpf) compiles this file too, with WPF defined: namespace Veldevik.Editor.Wpf.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;

#if WPF
namespace Veldevik.Editor.Wpf
#else
namespace Veldevik.Editor.TextSource
#endif
{
    /// <summary>
    /// Why the caret moved or the text changed.
    /// </summary>
    public enum UpdateReason
    {
        Other,
        Navigate,
        Insert,
        Delete,
        Break,
        UnBreak,
        Undo,
        Redo,
    }

    /// <summary>
    /// Edit state of a text.
    /// </summary>
    public interface IEdit
    {
        bool ReadOnly { get; set; }

        bool Modified { get; set; }

        bool Overwrite { get; set; }
    }

    /// <summary>
    /// Undo and redo of a text.
    /// </summary>
    public interface IUndo
    {
        bool CanUndo();

        bool CanRedo();

        void Undo();

        void Redo();

        void ClearUndo();
    }

    /// <summary>
    /// The lines of an editor's text.
    /// </summary>
    public interface ISyntaxStrings : IStringList
    {
        /// <summary>Whether Tab inserts spaces.</summary>
        bool UseSpaces { get; set; }

        int TabSize { get; set; }
    }

    /// <summary>
    /// A change of the text about to be made: the text between <see cref="Start"/> and <see cref="End"/> becomes <see cref="Text"/>.
    /// </summary>
    public class TextEditingEventArgs : EventArgs
    {
        public TextEditingEventArgs(Point start, Point end, string text, UpdateReason reason)
        {
            Start = start;
            End = end;
            Text = text;
            Reason = reason;
        }

        public Point Start { get; }

        public Point End { get; }

        public string Text { get; }

        public UpdateReason Reason { get; }
    }

    /// <summary>
    /// The text an editor shows.
    /// </summary>
    public interface ITextSource : IEdit, IUndo
    {
        string FileName { get; set; }

        ISyntaxStrings Lines { get; }

        string Text { get; set; }

        ILexer Lexer { get; set; }

        Point Position { get; set; }

        ILineStyles LineStyles { get; }

        event EventHandler<NotifyEventArgs> StateChanged;

        /// <summary>Raised before a change is made.</summary>
        event EventHandler<TextEditingEventArgs> Editing;

        void Undo(bool all);

        bool SaveFile(string fileName);

        bool LoadFile(string fileName);

        string GetText(Point start, Point end);

        /// <summary>Replaces the text between two points and gives the point after the new text.</summary>
        Point Replace(Point start, Point end, string text, UpdateReason reason = UpdateReason.Insert);

        Point InsertText(Point position, string text);

        void DeleteText(Point start, Point end);

        /// <summary>Colouring of a line: the lexer style (plus one) of each character, or null without a lexer.</summary>
        StringItemInfo[] GetColorData(int line);

        Point ValidatePosition(Point position);

        /// <summary>Starts a group of changes; gives the nesting level.</summary>
        int BeginUpdate();

        /// <summary>Ends a group of changes; gives the nesting level left. Listeners hear of the group's changes once, at the end.</summary>
        int EndUpdate();
    }

    /// <summary>
    /// The lines of a <see cref="TextSource"/>. Loading or setting the whole text goes through the source.
    /// </summary>
    public class SyntaxStrings : StringList, ISyntaxStrings
    {
        private readonly TextSource owner;

        public SyntaxStrings(TextSource owner)
        {
            this.owner = owner;
            Add(string.Empty);
        }

        public bool UseSpaces { get; set; }

        public int TabSize { get; set; } = EditConsts.DefaultTabSize;

        public override string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                base.Text = value;
                owner?.TextLoaded();
            }
        }
    }

    /// <summary>
    /// The text an editor shows.
    /// </summary>
    public class TextSource : ITextSource
    {
        private sealed class UndoItem
        {
            public Point Start;
            public Point OldEnd;
            public Point NewEnd;
            public string OldText;
            public string NewText;
            public Point PositionBefore;
            public UpdateReason Reason;
        }

        private readonly SyntaxStrings lines;
        private readonly List<UndoItem> undoList = new List<UndoItem>();
        private readonly List<int> states = new List<int> { 0 };
        private readonly LineStyles lineStyles;
        private int undoIndex;
        private int savedIndex;
        private bool modified;
        private bool readOnly;
        private bool overwrite;
        private Point position;
        private ILexer lexer;
        private string fileName = string.Empty;
        private StringItemInfo[] colorData;

        public TextSource()
        {
            lines = new SyntaxStrings(this);
            lineStyles = new LineStyles(this);
        }

        public event EventHandler<NotifyEventArgs> StateChanged;

        public event EventHandler<TextEditingEventArgs> Editing;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value ?? string.Empty; }
        }

        public ISyntaxStrings Lines => lines;

        public string Text
        {
            get { return lines.Text; }
            set { lines.Text = value; }
        }

        public ILexer Lexer
        {
            get
            {
                return lexer;
            }

            set
            {
                if (lexer == value)
                    return;
                lexer = value;
                if (lexer != null)
                    lexer.Strings = lines;
                ResetStates(0);
                OnStateChanged(new NotifyEventArgs(NotifyState.TextChanged));
            }
        }

        public ILineStyles LineStyles => lineStyles;

        public Point Position
        {
            get
            {
                return position;
            }

            set
            {
                value = ValidatePosition(value);
                if (position == value)
                    return;
                position = value;
                OnStateChanged(new NotifyEventArgs(NotifyState.PositionChanged, value.Y, value.Y));
            }
        }

        public bool ReadOnly
        {
            get
            {
                return readOnly;
            }

            set
            {
                if (readOnly == value)
                    return;
                readOnly = value;
                OnStateChanged(new NotifyEventArgs(NotifyState.ReadOnlyChanged));
            }
        }

        public bool Overwrite
        {
            get
            {
                return overwrite;
            }

            set
            {
                if (overwrite == value)
                    return;
                overwrite = value;
                OnStateChanged(new NotifyEventArgs(NotifyState.OverwriteChanged));
            }
        }

        /// <summary>
        /// True while the text differs from the one last loaded or saved (undoing back to it clears it).
        /// </summary>
        public bool Modified
        {
            get
            {
                return modified;
            }

            set
            {
                if (!value)
                    savedIndex = undoIndex;
                SetModified(value);
            }
        }

        public bool CanUndo() => undoIndex > 0;

        public bool CanRedo() => undoIndex < undoList.Count;

        public void Undo()
        {
            Undo(false);
        }

        /// <summary>
        /// Undoes the last change, or every change when <paramref name="all"/> is set.
        /// </summary>
        public void Undo(bool all)
        {
            do
            {
                if (!CanUndo())
                    return;
                var item = undoList[--undoIndex];
                Apply(item.Start, item.NewEnd, item.OldText, UpdateReason.Undo);
                position = ValidatePosition(item.PositionBefore);
                SetModified(undoIndex != savedIndex);
                OnStateChanged(new NotifyEventArgs(NotifyState.PositionChanged | NotifyState.TextChanged, item.Start.Y));
            }
            while (all);
        }

        public void Redo()
        {
            if (!CanRedo())
                return;
            var item = undoList[undoIndex++];
            position = Apply(item.Start, item.OldEnd, item.NewText, UpdateReason.Redo);
            SetModified(undoIndex != savedIndex);
            OnStateChanged(new NotifyEventArgs(NotifyState.PositionChanged | NotifyState.TextChanged, item.Start.Y));
        }

        public void ClearUndo()
        {
            undoList.Clear();
            undoIndex = 0;
            savedIndex = 0;
        }

        public bool SaveFile(string fileName)
        {
            if (!lines.SaveFile(fileName))
                return false;
            FileName = fileName;
            Modified = false;
            return true;
        }

        public bool LoadFile(string fileName)
        {
            if (!lines.LoadFile(fileName))
                return false;
            FileName = fileName;
            return true;
        }

        public Point ValidatePosition(Point value)
        {
            int y = Math.Max(0, Math.Min(value.Y, lines.Count - 1));
            int x = Math.Max(0, Math.Min(value.X, lines.Count == 0 ? 0 : lines[y].Length));
            return new Point(x, y);
        }

        public string GetText(Point start, Point end)
        {
            Order(ref start, ref end);
            start = ValidatePosition(start);
            end = ValidatePosition(end);
            if (start.Y == end.Y)
                return lines[start.Y].Substring(start.X, end.X - start.X);
            var sb = new StringBuilder(lines[start.Y].Substring(start.X));
            for (int i = start.Y + 1; i < end.Y; i++)
                sb.Append("\r\n").Append(lines[i]);
            sb.Append("\r\n").Append(lines[end.Y].Substring(0, end.X));
            return sb.ToString();
        }

        public Point InsertText(Point position, string text)
        {
            return Replace(position, position, text, UpdateReason.Insert);
        }

        public void DeleteText(Point start, Point end)
        {
            Replace(start, end, string.Empty, UpdateReason.Delete);
        }

        /// <summary>
        /// Replaces the text between two points by <paramref name="text"/> as one undo step and
        /// moves the caret after the new text. A read-only source is left as it is.
        /// </summary>
        public Point Replace(Point start, Point end, string text, UpdateReason reason = UpdateReason.Insert)
        {
            Order(ref start, ref end);
            start = ValidatePosition(start);
            end = ValidatePosition(end);
            text = text ?? string.Empty;
            if (readOnly || (start == end && text.Length == 0))
                return start;
            var item = new UndoItem
            {
                Start = start,
                OldEnd = end,
                OldText = GetText(start, end),
                NewText = text,
                PositionBefore = position,
                Reason = reason,
            };
            item.NewEnd = Apply(start, end, text, reason);
            if (undoIndex < undoList.Count)
            {
                undoList.RemoveRange(undoIndex, undoList.Count - undoIndex);
                if (savedIndex > undoIndex)
                    savedIndex = -1;
            }

            undoList.Add(item);
            undoIndex++;
            position = item.NewEnd;
            SetModified(undoIndex != savedIndex);
            OnStateChanged(new NotifyEventArgs(NotifyState.PositionChanged | NotifyState.TextChanged, start.Y));
            return item.NewEnd;
        }

        public StringItemInfo[] GetColorData(int line)
        {
            if (lexer == null || line < 0 || line >= lines.Count)
                return null;
            // States are computed line by line up to the one asked for; each line starts in the
            // state the line before it ended in. The lexer colours an array of the line's length.
            while (states.Count <= line)
            {
                int i = states.Count - 1;
                colorData = new StringItemInfo[lines[i].Length];
                states.Add(lexer.ParseText(states[i], i, lines[i], ref colorData));
            }

            // Parsers fill an array the length of the line (TextMate's and TypeScript's do not make one).
            StringItemInfo[] data = new StringItemInfo[lines[line].Length];
            int next = lexer.ParseText(states[line], line, lines[line], ref data);
            if (states.Count == line + 1)
                states.Add(next);
            else if (states[line + 1] != next)
            {
                // The line now ends in another state than before: the lines after it recolour.
                ResetStates(line + 1);
                states.Add(next);
            }

            return data;
        }

        internal void TextLoaded()
        {
            if (lines.Count == 0)
                lines.Add(string.Empty);
            ClearUndo();
            position = Point.Empty;
            lineStyles.Clear();
            ResetStates(0);
            SetModified(false);
            OnStateChanged(new NotifyEventArgs(NotifyState.TextChanged | NotifyState.PositionChanged | NotifyState.CountChanged));
        }

        private int updateCount;
        private NotifyState pendingState;
        private int pendingFirst = int.MaxValue;

        public int BeginUpdate()
        {
            return ++updateCount;
        }

        public int EndUpdate()
        {
            if (updateCount == 0)
                return 0;
            if (--updateCount == 0 && pendingState != NotifyState.None)
            {
                var e = new NotifyEventArgs(pendingState, pendingFirst == int.MaxValue ? 0 : pendingFirst);
                pendingState = NotifyState.None;
                pendingFirst = int.MaxValue;
                StateChanged?.Invoke(this, e);
            }

            return updateCount;
        }

        protected virtual void OnStateChanged(NotifyEventArgs e)
        {
            if (updateCount > 0)
            {
                pendingState |= e.State;
                pendingFirst = Math.Min(pendingFirst, e.FirstChanged);
                return;
            }

            StateChanged?.Invoke(this, e);
        }

        internal void RaiseLineStylesChanged(int line)
        {
            OnStateChanged(new NotifyEventArgs(NotifyState.LineStylesChanged, line, line));
        }

        private Point Apply(Point start, Point end, string text, UpdateReason reason)
        {
            Editing?.Invoke(this, new TextEditingEventArgs(start, end, text, reason));
            string head = lines[start.Y].Substring(0, start.X);
            string tail = lines[end.Y].Substring(end.X);
            string[] parts = StringList.SplitLines(text);
            lines.RemoveRange(start.Y, end.Y - start.Y + 1);
            var inserted = new List<string>(parts.Length);
            for (int i = 0; i < parts.Length; i++)
                inserted.Add(parts[i]);
            inserted[0] = head + inserted[0];
            int lastIndex = inserted.Count - 1;
            int endX = inserted[lastIndex].Length;
            inserted[lastIndex] += tail;
            lines.InsertRange(start.Y, inserted);
            lineStyles.Shift(start, end, lastIndex - (end.Y - start.Y));
            ResetStates(start.Y);
            return new Point(endX, start.Y + lastIndex);
        }

        private void SetModified(bool value)
        {
            if (modified == value)
                return;
            modified = value;
            OnStateChanged(new NotifyEventArgs(NotifyState.ModifiedChanged));
        }

        private void ResetStates(int line)
        {
            line = Math.Max(1, line);
            if (states.Count > line)
                states.RemoveRange(line, states.Count - line);
        }

        internal static void Order(ref Point start, ref Point end)
        {
            if (end.Y < start.Y || (end.Y == start.Y && end.X < start.X))
            {
                var t = start;
                start = end;
                end = t;
            }
        }
    }
}

/*
 * The text a MitaVo SyntaxEdit shows: its lines, the caret position, undo and redo, the modified
 * flag, the lexer states carried from line to line (each line is coloured from the state the line
 * before it ends in) and the line styles. Every edit goes through Replace, which records one undo
 * step, raises Editing before the lines change, drops the lexer states from the first changed line
 * on, moves the line styles and raises StateChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor.TextSource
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
    /// The lines of an editor's text.
    /// </summary>
    public interface ISyntaxStrings : IStringList
    {
        /// <summary>Appends text at the end; each line of it becomes a line (a final line break ends the last one).</summary>
        new void Add(string text);

        /// <summary>Removes all lines.</summary>
        new void Clear();
    }

    /// <summary>
    /// A change about to be made: the text between <see cref="Start"/> and <see cref="End"/> becomes <see cref="Text"/>.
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
    public interface ITextSource
    {
        string FileName { get; set; }

        ISyntaxStrings Lines { get; }

        string Text { get; set; }

        ILexer Lexer { get; set; }

        Point Position { get; set; }

        bool ReadOnly { get; set; }

        bool Modified { get; set; }

        ILineStyles LineStyles { get; }

        event EventHandler<NotifyEventArgs> StateChanged;

        /// <summary>Raised before a change is made.</summary>
        event EventHandler<TextEditingEventArgs> Editing;

        bool CanUndo();

        bool CanRedo();

        void Undo();

        void Redo();

        string GetText(Point start, Point end);

        /// <summary>Replaces the text between two points and gives the point after the new text.</summary>
        Point Replace(Point start, Point end, string text, UpdateReason reason = UpdateReason.Insert);

        /// <summary>Colouring of a line: the lexer style of each character, or null without a lexer.</summary>
        StringItemInfo[] GetColorData(int line);

        Point ValidatePosition(Point position);
    }

    /// <summary>
    /// The lines of a <see cref="TextSource"/>; changes made through them reach the source.
    /// </summary>
    public class SyntaxStrings : StringList, ITextStrings
    {
        private readonly TextSource owner;

        public SyntaxStrings(TextSource owner)
        {
            this.owner = owner;
        }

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

        public new void Add(string text)
        {
            int first = Count;
            var parts = SplitLines(text ?? string.Empty);
            int count = parts.Length;
            if (count > 1 && parts[count - 1].Length == 0)
                count--;
            for (int i = 0; i < count; i++)
                base.Add(parts[i]);
            owner?.LinesAdded(first);
        }

        public new void Clear()
        {
            base.Clear();
            owner?.TextLoaded();
        }

        public override bool LoadFile(string fileName)
        {
            if (!base.LoadFile(fileName))
                return false;
            if (owner != null)
                owner.FileName = fileName;
            return true;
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
        }

        private readonly SyntaxStrings lines;
        private readonly List<UndoItem> undoList = new List<UndoItem>();
        private readonly List<int> states = new List<int> { 0 };
        private readonly LineStyles lineStyles;
        private int undoIndex;
        private int savedIndex;
        private bool modified;
        private bool readOnly;
        private Point position;
        private ILexer lexer;
        private string fileName = string.Empty;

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
            if (!CanUndo())
                return;
            var item = undoList[--undoIndex];
            Apply(item.Start, item.NewEnd, item.OldText, UpdateReason.Undo);
            position = ValidatePosition(item.PositionBefore);
            SetModified(undoIndex != savedIndex);
            OnStateChanged(new NotifyEventArgs(NotifyState.PositionChanged | NotifyState.TextChanged, item.Start.Y));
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

        public Point ValidatePosition(Point value)
        {
            if (lines.Count == 0)
                return Point.Empty;
            int y = Math.Max(0, Math.Min(value.Y, lines.Count - 1));
            int x = Math.Max(0, Math.Min(value.X, lines[y].Length));
            return new Point(x, y);
        }

        public string GetText(Point start, Point end)
        {
            Order(ref start, ref end);
            start = ValidatePosition(start);
            end = ValidatePosition(end);
            if (lines.Count == 0)
                return string.Empty;
            if (start.Y == end.Y)
                return lines[start.Y].Substring(start.X, end.X - start.X);
            var sb = new StringBuilder(lines[start.Y].Substring(start.X));
            for (int i = start.Y + 1; i < end.Y; i++)
                sb.Append("\r\n").Append(lines[i]);
            sb.Append("\r\n").Append(lines[end.Y].Substring(0, end.X));
            return sb.ToString();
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
            // state the line before it ended in.
            while (states.Count <= line)
            {
                int i = states.Count - 1;
                StringItemInfo[] skipped = null;
                states.Add(lexer.ParseText(states[i], i, lines[i], ref skipped));
            }

            StringItemInfo[] data = null;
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
            undoList.Clear();
            undoIndex = 0;
            savedIndex = 0;
            position = Point.Empty;
            lineStyles.Clear();
            ResetStates(0);
            SetModified(false);
            OnStateChanged(new NotifyEventArgs(NotifyState.TextChanged | NotifyState.PositionChanged | NotifyState.CountChanged));
        }

        internal void LinesAdded(int first)
        {
            ResetStates(first);
            OnStateChanged(new NotifyEventArgs(NotifyState.TextChanged | NotifyState.CountChanged, first));
        }

        internal void RaiseLineStylesChanged(int line)
        {
            OnStateChanged(new NotifyEventArgs(NotifyState.LineStylesChanged, line, line));
        }

        protected virtual void OnStateChanged(NotifyEventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }

        private Point Apply(Point start, Point end, string text, UpdateReason reason)
        {
            Editing?.Invoke(this, new TextEditingEventArgs(start, end, text, reason));
            if (lines.Count == 0)
                lines.Insert(0, string.Empty);
            string head = lines[start.Y].Substring(0, start.X);
            string tail = lines[end.Y].Substring(end.X);
            var inserted = new List<string>(StringList.SplitLines(text));
            inserted[0] = head + inserted[0];
            int lastIndex = inserted.Count - 1;
            int endX = inserted[lastIndex].Length;
            inserted[lastIndex] += tail;
            lines.RemoveRange(start.Y, end.Y - start.Y + 1);
            lines.InsertRange(start.Y, inserted);
            lineStyles.Shift(start, lastIndex - (end.Y - start.Y));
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

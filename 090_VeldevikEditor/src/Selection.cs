/*
 * The selection of an editor: the text between its anchor and its active end. Keyboard and
 * mouse moves of the caret extend it (with Shift) or clear it; setting the caret through
 * Position leaves it as it is; a change of the text clears it.
 * 093 (Veldevik.Editor.Wpf) compiles this file too, with WPF defined: namespace Veldevik.Editor.Wpf.
 */
using System;
using System.Drawing;
#if WPF
using System.Windows;
using Point = System.Drawing.Point;
using SyntaxEdit = Veldevik.Editor.Wpf.TextEditor;
using TextSourceClass = Veldevik.Editor.Wpf.TextSource;
#else
using System.Windows.Forms;
using Veldevik.Editor.TextSource;
using TextSourceClass = Veldevik.Editor.TextSource.TextSource;
#endif

#if WPF
namespace Veldevik.Editor.Wpf
#else
namespace Veldevik.Editor
#endif
{
    /// <summary>
    /// The selection of an editor.
    /// </summary>
    public class Selection
    {
        private readonly SyntaxEdit owner;
        private Point anchor;
        private Point active;

        public Selection(SyntaxEdit owner)
        {
            this.owner = owner;
        }

        public event EventHandler SelectionChanged;

        /// <summary>Where the selection started (the end away from the caret).</summary>
        public Point Anchor => anchor;

        public bool IsEmpty => anchor == active;

        /// <summary>The first point of the selection.</summary>
        public Point Start
        {
            get
            {
                Point s = anchor, e = active;
                TextSourceClass.Order(ref s, ref e);
                return s;
            }
        }

        /// <summary>The point after the selection.</summary>
        public Point End
        {
            get
            {
                Point s = anchor, e = active;
                TextSourceClass.Order(ref s, ref e);
                return e;
            }
        }

        public string SelectedText => IsEmpty ? string.Empty : owner.Source.GetText(Start, End);

        /// <summary>Number of characters selected (a line break counts two).</summary>
        public int SelectionLength => SelectedText.Length;

        public bool IsSelected(int line, int column)
        {
            if (IsEmpty)
                return false;
            Point s = Start, e = End;
            if (line < s.Y || line > e.Y)
                return false;
            if (line == s.Y && column < s.X)
                return false;
            if (line == e.Y && column >= e.X)
                return false;
            return true;
        }

        public void SetSelection(Point start, Point end)
        {
            anchor = owner.Source.ValidatePosition(start);
            active = owner.Source.ValidatePosition(end);
            owner.SetCaret(active);
            OnSelectionChanged();
        }

        public void Clear()
        {
            bool wasEmpty = IsEmpty;
            Follow();
            if (!wasEmpty)
                OnSelectionChanged();
        }

        public void SelectAll()
        {
            var lines = owner.Lines;
            SetSelection(Point.Empty, new Point(lines[lines.Count - 1].Length, lines.Count - 1));
        }

        /// <summary>Selects the word at the caret.</summary>
        public void SelectWord()
        {
            Point p = owner.Position;
            string line = owner.Lines[p.Y];
            int s = p.X, e = p.X;
            while (s > 0 && IsWordChar(line[s - 1]))
                s--;
            while (e < line.Length && IsWordChar(line[e]))
                e++;
            SetSelection(new Point(s, p.Y), new Point(e, p.Y));
        }

        /// <summary>Selects the caret line with its line break.</summary>
        public void SelectLine()
        {
            int y = owner.Position.Y;
            if (y + 1 < owner.Lines.Count)
                SetSelection(new Point(0, y), new Point(0, y + 1));
            else
                SetSelection(new Point(0, y), new Point(owner.Lines[y].Length, y));
        }

        public bool CanCopy() => !IsEmpty;

        public bool CanCut() => !IsEmpty && !owner.Source.ReadOnly;

        public bool CanDelete() => !owner.Source.ReadOnly;

        public bool CanPaste()
        {
            if (owner.Source.ReadOnly)
                return false;
            try
            {
                return Clipboard.ContainsText();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Copy()
        {
            if (CanCopy())
                Clipboard.SetText(SelectedText);
        }

        public void Cut()
        {
            if (!CanCut())
                return;
            Copy();
            Delete();
        }

        public void Paste()
        {
            if (CanPaste())
                InsertText(Clipboard.GetText());
        }

        /// <summary>Deletes the selected text.</summary>
        public void Delete()
        {
            if (IsEmpty || owner.Source.ReadOnly)
                return;
            owner.ReplaceText(Start, End, string.Empty, UpdateReason.Delete);
        }

        /// <summary>Deletes the selection, or the character after the caret (joining lines at a line end).</summary>
        public void DeleteRight()
        {
            if (!IsEmpty)
            {
                Delete();
                return;
            }

            Point p = owner.Position;
            var lines = owner.Lines;
            if (p.X < lines[p.Y].Length)
                owner.ReplaceText(p, new Point(p.X + 1, p.Y), string.Empty, UpdateReason.Delete);
            else if (p.Y + 1 < lines.Count)
                owner.ReplaceText(p, new Point(0, p.Y + 1), string.Empty, UpdateReason.UnBreak);
        }

        /// <summary>Deletes the selection, or the character before the caret (joining lines at a line start).</summary>
        public void DeleteLeft()
        {
            if (!IsEmpty)
            {
                Delete();
                return;
            }

            Point p = owner.Position;
            if (p.X > 0)
                owner.ReplaceText(new Point(p.X - 1, p.Y), p, string.Empty, UpdateReason.Delete);
            else if (p.Y > 0)
                owner.ReplaceText(new Point(owner.Lines[p.Y - 1].Length, p.Y - 1), p, string.Empty, UpdateReason.UnBreak);
        }

        /// <summary>Replaces the selection (or inserts at the caret) by <paramref name="text"/>.</summary>
        public void InsertText(string text)
        {
            owner.ReplaceText(Start, End, text, text.Contains("\n") ? UpdateReason.Break : UpdateReason.Insert);
        }

        /// <summary>Collapses the selection at the caret.</summary>
        internal void Follow()
        {
            anchor = active = owner.Position;
        }

        /// <summary>Extends the selection to the caret moved from <paramref name="oldCaret"/> to <paramref name="newCaret"/>.</summary>
        internal void Extend(Point oldCaret, Point newCaret)
        {
            if (IsEmpty || (oldCaret != active && oldCaret != anchor))
                anchor = oldCaret;
            else if (oldCaret == anchor)
                anchor = active;
            active = newCaret;
        }

        internal void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(owner, EventArgs.Empty);
            owner.RaiseSourceStateChanged(new NotifyEventArgs(NotifyState.SelectionChanged, owner.Position.Y, owner.Position.Y));
        }

        internal static bool IsWordChar(char ch) => char.IsLetterOrDigit(ch) || ch == '_';
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace Veldevik.Syntax
{
    /// <summary>
    /// Marks a character beside its lexer style.
    /// </summary>
    [Flags]
    public enum TextStyle
    {
        None = 0,
        Normal = 0,
        SyntaxError = 1,
        Hyperlink = 2,
        OutlineSection = 4,
        Whitespace = 8,
    }

    /// <summary>
    /// Colouring data of one character: <see cref="Data"/> is the lexer style index plus one (0 means no style).
    /// </summary>
    public struct StringItemInfo
    {
        public byte Data;

        public TextStyle TextStyle;
    }

    /// <summary>
    /// The lines of a text.
    /// </summary>
    public interface IStringList : IList<string>
    {
        string Text { get; set; }

        bool LoadFile(string fileName);

        bool LoadFile(string fileName, Encoding encoding);

        bool SaveFile(string fileName);

        void AddRange(IEnumerable<string> lines);
    }

    /// <summary>
    /// The lines of a text, loaded from a string or a file.
    /// </summary>
    public class StringList : List<string>, IStringList
    {
        public StringList()
        {
        }

        public StringList(IEnumerable<string> lines)
            : base(lines)
        {
        }

        /// <summary>
        /// Gets or sets the whole text; lines are split at CR LF, LF or CR and joined with CR LF.
        /// </summary>
        public virtual string Text
        {
            get
            {
                return string.Join("\r\n", this);
            }

            set
            {
                Clear();
                AddRange(SplitLines(value ?? string.Empty));
            }
        }

        public static string[] SplitLines(string text)
        {
            return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        }

        public virtual bool LoadFile(string fileName)
        {
            return LoadFile(fileName, Encoding.UTF8);
        }

        public virtual bool LoadFile(string fileName, Encoding encoding)
        {
            if (!File.Exists(fileName))
                return false;
            Text = File.ReadAllText(fileName, encoding ?? Encoding.UTF8);
            return true;
        }

        public virtual bool SaveFile(string fileName)
        {
            File.WriteAllText(fileName, Text);
            return true;
        }
    }

    /// <summary>
    /// One text change: the text between <see cref="StartPt"/> and <see cref="EndPt"/> is replaced by <see cref="Text"/>.
    /// </summary>
    public interface ITextUndo
    {
        Point StartPt { get; set; }

        Point EndPt { get; set; }

        string Text { get; set; }

        object Data { get; set; }

        /// <summary>The file the change belongs to, when it is not the parser's own.</summary>
        string FileName { get; set; }
    }

    /// <summary>
    /// A list of text changes.
    /// </summary>
    public interface ITextUndoList : IList<ITextUndo>
    {
    }

    /// <summary>
    /// One text change.
    /// </summary>
    public class TextUndo : ITextUndo
    {
        public TextUndo()
        {
        }

        public TextUndo(Point startPt, Point endPt, string text, object data = null)
        {
            StartPt = startPt;
            EndPt = endPt;
            Text = text;
            Data = data;
        }

        /// <summary>
        /// A change inside one line: <paramref name="length"/> characters from column <paramref name="position"/>.
        /// </summary>
        public TextUndo(int position, int length, string text, object data)
            : this(new Point(position, 0), new Point(position + length, 0), text, data)
        {
        }

        public Point StartPt { get; set; }

        public Point EndPt { get; set; }

        public string Text { get; set; }

        public object Data { get; set; }

        public string FileName { get; set; }
    }

    /// <summary>
    /// A list of text changes.
    /// </summary>
    public class TextUndoList : List<ITextUndo>, ITextUndoList
    {
    }
}

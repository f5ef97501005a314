using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace Veldevik.Syntax.Lexer
{
    /// <summary>
    /// Font style of a lexer style.
    /// </summary>
    [Flags]
    public enum LexFontStyle
    {
        None = 0,
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        StrikeOut = 8,
    }

    /// <summary>
    /// How a piece of text is drawn.
    /// </summary>
    public interface ILexStyle
    {
        string Name { get; set; }

        string Desc { get; set; }

        int Index { get; set; }

        Color ForeColor { get; set; }

        Color BackColor { get; set; }

        LexFontStyle FontStyle { get; set; }

        /// <summary>
        /// Whether the text is prose (comments, strings), as spell checking wants.
        /// </summary>
        bool PlainText { get; set; }
    }

    /// <summary>
    /// How a piece of text is drawn.
    /// </summary>
    public class LexStyle : ILexStyle
    {
        public LexStyle()
        {
        }

        public LexStyle(ILexScheme scheme)
        {
            Scheme = scheme;
        }

        public ILexScheme Scheme { get; private set; }

        public string Name { get; set; } = string.Empty;

        public string Desc { get; set; } = string.Empty;

        public int Index { get; set; } = -1;

        public Color ForeColor { get; set; }

        public Color BackColor { get; set; }

        public LexFontStyle FontStyle { get; set; }

        public bool PlainText { get; set; }
    }

    /// <summary>
    /// The styles of a scheme; a style's index is its place in the list.
    /// </summary>
    public interface ILexStyles : IList<ILexStyle>
    {
        int IndexOf(string name);

        /// <summary>Gives the style of this name, or null.</summary>
        ILexStyle FindLexStyle(string name);
    }

    /// <summary>
    /// The styles of a scheme; Add sets the style's <see cref="ILexStyle.Index"/>.
    /// </summary>
    public class LexStyles : System.Collections.ObjectModel.Collection<ILexStyle>, ILexStyles
    {
        public int IndexOf(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                if (string.Equals(this[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return -1;
        }

        public ILexStyle FindLexStyle(string name)
        {
            int index = IndexOf(name);
            return index >= 0 ? this[index] : null;
        }

        protected override void InsertItem(int index, ILexStyle item)
        {
            base.InsertItem(index, item);
            Renumber();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Renumber();
        }

        private void Renumber()
        {
            for (int i = 0; i < Count; i++)
                this[i].Index = i;
        }
    }

    /// <summary>
    /// A rule of a lexer state: text matching <see cref="Expression"/> at the current position gets
    /// <see cref="Style"/>, and the lexer goes on in <see cref="LeaveState"/> (or stays, when it is -1).
    /// </summary>
    public class LexSyntaxBlock
    {
        private Regex regex;
        private string expression = string.Empty;

        public string Name { get; set; } = string.Empty;

        public int Style { get; set; }

        public int LeaveState { get; set; } = -1;

        public string Expression
        {
            get
            {
                return expression;
            }

            set
            {
                expression = value ?? string.Empty;
                regex = null;
            }
        }

        public bool CaseSensitive { get; set; } = true;

        /// <summary>
        /// Words that get <see cref="ReswordStyle"/> when a match of this block is one of them.
        /// </summary>
        public ICollection<string> Reswords { get; } = new HashSet<string>(StringComparer.Ordinal);

        public int ReswordStyle { get; set; } = -1;

        public Regex Regex
        {
            get
            {
                if (regex == null)
                {
                    RegexOptions opts = RegexOptions.CultureInvariant;
                    if (!CaseSensitive)
                        opts |= RegexOptions.IgnoreCase;
                    regex = new Regex("\\G(?:" + expression + ")", opts);
                }

                return regex;
            }
        }
    }

    /// <summary>
    /// A lexer state of a scheme with its rules, tried in order.
    /// </summary>
    public class LexState
    {
        public string Name { get; set; } = string.Empty;

        public int Index { get; set; }

        /// <summary>
        /// Style of a character no rule matches.
        /// </summary>
        public int Style { get; set; }

        public bool CaseSensitive { get; set; } = true;

        public IList<LexSyntaxBlock> SyntaxBlocks { get; } = new List<LexSyntaxBlock>();

        /// <summary>
        /// Keyword lists of the state: words and the style they get. A word is found when a rule
        /// matches exactly that word.
        /// </summary>
        public IDictionary<string, int> Reswords { get; private set; } = new Dictionary<string, int>(StringComparer.Ordinal);

        internal void SetCaseSensitive(bool value)
        {
            CaseSensitive = value;
            var words = new Dictionary<string, int>(value ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
            foreach (var pair in Reswords)
                words[pair.Key] = pair.Value;
            Reswords = words;
        }
    }

    /// <summary>
    /// A set of styles and, for scheme-driven lexing, the states with their rules.
    /// </summary>
    public interface ILexScheme
    {
        string Name { get; set; }

        string Author { get; set; }

        string Desc { get; set; }

        string FileType { get; set; }

        ILexStyles Styles { get; }

        IList<LexState> States { get; }

        void Clear();

        /// <summary>
        /// Loads styles and states from the XML scheme text (see <see cref="LexScheme.LoadXml"/>).
        /// </summary>
        void LoadXml(string xml);

        int GetStyleIndex(string name);
    }

    /// <summary>
    /// A lexer scheme. Its XML form:
    /// <code>
    /// &lt;LexScheme Name="C#" FileType=".cs" CaseSensitive="true"&gt;
    ///   &lt;Styles&gt;&lt;Style Name="keywords" ForeColor="Blue" FontStyle="Bold" PlainText="false"/&gt;...&lt;/Styles&gt;
    ///   &lt;States&gt;
    ///     &lt;State Name="normal" Style="idents" CaseSensitive="true"&gt;
    ///       &lt;Block Style="comments" Expression="/\*" LeaveState="comment"/&gt;
    ///       &lt;Block Style="idents" Expression="[A-Za-z_]\w*"/&gt;
    ///       &lt;Reswords Style="keywords"&gt;class if else&lt;/Reswords&gt;
    ///     &lt;/State&gt;
    ///   &lt;/States&gt;
    /// &lt;/LexScheme&gt;
    /// </code>
    /// The first state is the start state (0). Blocks are regular expressions tried in order at the
    /// current position; a match gets the block's style, or a resword list's style when the matched
    /// text is one of its words.
    /// </summary>
    public class LexScheme : ILexScheme
    {
        private readonly LexStyles styles = new LexStyles();
        private readonly List<LexState> states = new List<LexState>();

        public string Name { get; set; } = string.Empty;

        public string Author { get; set; } = string.Empty;

        public string Desc { get; set; } = string.Empty;

        public string FileType { get; set; } = string.Empty;

        public bool CaseSensitive { get; set; } = true;

        public ILexStyles Styles => styles;

        public IList<LexState> States => states;

        public virtual void Clear()
        {
            styles.Clear();
            states.Clear();
            Name = string.Empty;
            Author = string.Empty;
            Desc = string.Empty;
            FileType = string.Empty;
            CaseSensitive = true;
        }

        public int GetStyleIndex(string name)
        {
            return styles.IndexOf(name);
        }

        public virtual void LoadXml(string xml)
        {
            Clear();
            if (string.IsNullOrEmpty(xml))
                return;

            var doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement root = doc.DocumentElement;
            Name = Attr(root, "Name");
            Author = Attr(root, "Author");
            Desc = Attr(root, "Desc");
            FileType = Attr(root, "FileType");
            CaseSensitive = Attr(root, "CaseSensitive") != "false";

            foreach (XmlElement el in Elements(root, "Styles", "Style"))
            {
                var style = new LexStyle(this);
                style.Name = Attr(el, "Name");
                style.Desc = Attr(el, "Desc");
                style.ForeColor = ParseColor(Attr(el, "ForeColor"));
                style.BackColor = ParseColor(Attr(el, "BackColor"));
                style.FontStyle = ParseFontStyle(Attr(el, "FontStyle"));
                style.PlainText = Attr(el, "PlainText") == "true";
                styles.Add(style);
            }

            var stateElements = Elements(root, "States", "State");
            foreach (XmlElement el in stateElements)
                states.Add(new LexState { Name = Attr(el, "Name"), Index = states.Count });

            for (int i = 0; i < stateElements.Count; i++)
            {
                XmlElement el = stateElements[i];
                LexState state = states[i];
                string cs = Attr(el, "CaseSensitive");
                state.SetCaseSensitive(cs == string.Empty ? CaseSensitive : cs != "false");
                state.Style = StyleOf(el, 0);
                foreach (XmlNode child in el.ChildNodes)
                {
                    if (!(child is XmlElement item))
                        continue;
                    if (item.Name == "Block")
                    {
                        var block = new LexSyntaxBlock();
                        block.Name = Attr(item, "Name");
                        block.Style = StyleOf(item, state.Style);
                        block.CaseSensitive = state.CaseSensitive;
                        block.Expression = Attr(item, "Expression");
                        string leave = Attr(item, "LeaveState");
                        block.LeaveState = leave == string.Empty ? -1 : StateIndex(leave);
                        state.SyntaxBlocks.Add(block);
                    }
                    else if (item.Name == "Reswords")
                    {
                        int style = StyleOf(item, state.Style);
                        foreach (string word in item.InnerText.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                            state.Reswords[word] = style;
                    }
                }
            }
        }

        private int StateIndex(string name)
        {
            foreach (var state in states)
            {
                if (state.Name == name)
                    return state.Index;
            }

            throw new FormatException("Unknown lexer state '" + name + "' in scheme " + Name);
        }

        private int StyleOf(XmlElement el, int defaultStyle)
        {
            string name = Attr(el, "Style");
            if (name == string.Empty)
                return defaultStyle;
            int index = styles.IndexOf(name);
            if (index < 0)
                throw new FormatException("Unknown style '" + name + "' in scheme " + Name);
            return index;
        }

        private static List<XmlElement> Elements(XmlElement root, string group, string name)
        {
            var result = new List<XmlElement>();
            foreach (XmlNode g in root.ChildNodes)
            {
                if (g is XmlElement ge && ge.Name == group)
                {
                    foreach (XmlNode n in ge.ChildNodes)
                    {
                        if (n is XmlElement e && e.Name == name)
                            result.Add(e);
                    }
                }
            }

            return result;
        }

        private static string Attr(XmlElement el, string name)
        {
            return el.HasAttribute(name) ? el.GetAttribute(name) : string.Empty;
        }

        private static Color ParseColor(string value)
        {
            if (string.IsNullOrEmpty(value))
                return Color.Empty;
            if (value[0] == '#')
                return Color.FromArgb(unchecked((int)0xFF000000 | int.Parse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture)));
            return Color.FromName(value);
        }

        private static LexFontStyle ParseFontStyle(string value)
        {
            if (string.IsNullOrEmpty(value))
                return LexFontStyle.None;
            return (LexFontStyle)Enum.Parse(typeof(LexFontStyle), value.Replace(' ', ','), true);
        }
    }
}

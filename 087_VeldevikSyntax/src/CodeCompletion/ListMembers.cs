using System;
using System.Collections.Generic;
using System.Text;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// What the editor shows for a code completion: a list, a tip or a brace to insert.
    /// </summary>
    public interface ICodeCompletionProvider : System.Collections.IEnumerable
    {
        /// <summary>Image strip for the items (ImageList or another IDisposable image holder).</summary>
        object Images { get; set; }

        int SelIndex { get; set; }

        bool UseHtmlFormatting { get; set; }

        int Count { get; }

        string GetColumnText(int index, int column);

        string GetDescription(int index);

        int GetImageIndex(int index);
    }

    /// <summary>
    /// One completion item.
    /// </summary>
    public interface IListMember
    {
        IListMembers Owner { get; set; }

        string Name { get; set; }

        string DisplayText { get; set; }

        /// <summary>Text shown for a parameter (its declaration) or inserted for a member.</summary>
        string Text { get; set; }

        string InsertText { get; set; }

        string Description { get; set; }

        string DataType { get; set; }

        string Qualifier { get; set; }

        string ParentName { get; set; }

        int ImageIndex { get; set; }

        int MemberType { get; set; }

        bool IsStatic { get; set; }

        bool Selected { get; set; }

        object Obj { get; set; }

        IParameterMembers Parameters { get; set; }

        int CurrentParamIndex { get; set; }

        CodeCompletionCategory Category { get; set; }

        /// <summary>The parameter list as shown (see <see cref="GetParamText"/>), formatted when the owner uses HTML.</summary>
        string ParamText { get; }

        string GetParamText(bool useFormatting);

        string GetTemplate(bool compact);
    }

    /// <summary>
    /// A parameter of a member.
    /// </summary>
    public interface IParameterMember : IListMember
    {
    }

    /// <summary>
    /// The parameters of a member.
    /// </summary>
    public interface IParameterMembers : IList<IListMember>
    {
        IParameterMember AddParameterMember();
    }

    /// <summary>
    /// A list of completion items.
    /// </summary>
    public interface IListMembers : ICodeCompletionProvider, IList<IListMember>
    {
        new int Count { get; }

        bool ShowDescriptions { get; set; }

        bool ShowQualifiers { get; set; }

        bool ShowResults { get; set; }

        bool ShowParams { get; set; }

        /// <summary>Whether the list is sorted by name before it shows.</summary>
        bool NeedSort { get; }

        /// <summary>The character that opened the list.</summary>
        char InvokeChar { get; set; }

        string ParentName { get; set; }

        /// <summary>Raised when the popup showing the list closes.</summary>
        event EventHandler<ClosingEventArgs> ClosePopup;

        /// <summary>Raises <see cref="ClosePopup"/>; called by the popup that shows the list.</summary>
        void OnClosePopup(ClosingEventArgs e);

        IListMember AddListMember();

        /// <summary>Adds a member made by the caller and gives it back.</summary>
        IListMember AddListMember(IListMember member);

        IListMember CreateListMember();

        void Sort();
    }

    /// <summary>
    /// A parameter tip: the overloads of the called method.
    /// </summary>
    public interface IParameterInfo : IListMembers
    {
        int CurrentParamIndex { get; set; }
    }

    /// <summary>
    /// A description tip.
    /// </summary>
    public interface IQuickInfo : IListMembers
    {
        string Text { get; set; }

        /// <summary>The name of the symbol described.</summary>
        string Symbol { get; set; }

        /// <summary>Whether the symbol can be evaluated (e.g. by a debugger's data tip).</summary>
        bool CanEvaluateSymbol { get; set; }
    }

    /// <summary>
    /// One completion item.
    /// </summary>
    public class ListMember : IListMember
    {
        private CodeCompletionCategory category;
        private string description = string.Empty;
        private string name = string.Empty;

        public ListMember()
        {
        }

        public ListMember(IListMembers owner)
        {
            Owner = owner;
        }

        public IListMembers Owner { get; set; }

        public virtual string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value ?? string.Empty;
            }
        }

        public string DisplayText { get; set; }

        public string Text { get; set; } = string.Empty;

        public string InsertText { get; set; }

        public virtual string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value ?? string.Empty;
            }
        }

        public string DataType { get; set; } = string.Empty;

        public string Qualifier { get; set; } = string.Empty;

        public string ParentName { get; set; } = string.Empty;

        public int ImageIndex { get; set; } = -1;

        public int MemberType { get; set; }

        public bool IsStatic { get; set; }

        public bool Selected { get; set; }

        public object Obj { get; set; }

        public IParameterMembers Parameters { get; set; }

        public int CurrentParamIndex { get; set; }

        /// <summary>What the member is besides its type (getter, setter, no generated description).</summary>
        public CodeCompletionMemberAttributes Attributes { get; set; }

        /// <summary>How many other overloads the member has.</summary>
        public int Overloads { get; set; }

        public string ParamText => GetParamText(Owner != null && Owner.UseHtmlFormatting);

        public virtual CodeCompletionCategory Category
        {
            get
            {
                return category;
            }

            set
            {
                category = value;
            }
        }

        /// <summary>
        /// Gives the parameter list "(a, b)", the current parameter in bold when formatting.
        /// </summary>
        public virtual string GetParamText(bool useFormatting)
        {
            if (Parameters == null)
                return string.Empty;
            var sb = new StringBuilder("(");
            for (int i = 0; i < Parameters.Count; i++)
            {
                var p = Parameters[i];
                string arg = !string.IsNullOrEmpty(p.Text) ? p.Text : p.Name;
                if (useFormatting && i == CurrentParamIndex)
                    arg = SyntaxConsts.DefaultBoldTag + arg + SyntaxConsts.DefaultBoldEndTag;
                if (i > 0)
                    sb.Append(", ");
                sb.Append(arg);
            }

            return sb.Append(')').ToString();
        }

        /// <summary>
        /// Gives the text a chosen item inserts.
        /// </summary>
        public virtual string GetTemplate(bool compact)
        {
            return InsertText ?? Name;
        }

        public override string ToString() => DisplayText ?? Name;

        /// <summary>
        /// Removes the given words from a space-separated text, e.g. ("public virtual", {"virtual"}) gives "public".
        /// </summary>
        public static string RemoveStrings(string text, string[] strings)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            var words = new List<string>(text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            words.RemoveAll(w => Array.IndexOf(strings, w) >= 0);
            return string.Join(" ", words);
        }

        /// <summary>
        /// Joins the non-empty parts with single spaces, e.g. ("public", "", "int", "x") gives "public int x".
        /// </summary>
        public static string JoinWithSpace(params string[] parts)
        {
            var sb = new StringBuilder();
            foreach (string part in parts)
            {
                if (string.IsNullOrEmpty(part))
                    continue;
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(part);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// The parameters of a member.
    /// </summary>
    public class ParameterMembers : List<IListMember>, IParameterMembers
    {
        public IParameterMember AddParameterMember()
        {
            var member = new ParameterMember();
            Add(member);
            return member;
        }
    }

    /// <summary>
    /// A parameter of a member.
    /// </summary>
    public class ParameterMember : ListMember, IParameterMember
    {
    }

    /// <summary>
    /// A list of completion items. Column 0 is the name, 1 the member type, 2 the data type.
    /// </summary>
    public class ListMembers : List<IListMember>, IListMembers
    {
        private int selIndex = -1;

        public object Images { get; set; }

        public int SelIndex
        {
            get
            {
                return selIndex;
            }

            set
            {
                selIndex = value;
            }
        }

        public bool UseHtmlFormatting { get; set; }

        public bool ShowDescriptions { get; set; } = true;

        public bool ShowQualifiers { get; set; }

        public bool ShowResults { get; set; }

        public bool ShowParams { get; set; }

        public virtual bool NeedSort => true;

        /// <summary>The character that opened the list.</summary>
        public char InvokeChar { get; set; }

        public string ParentName { get; set; } = string.Empty;

        public event EventHandler<ClosingEventArgs> ClosePopup;

        public virtual void OnClosePopup(ClosingEventArgs e)
        {
            if (e.Provider == null)
                e.Provider = this;
            ClosePopup?.Invoke(this, e);
        }

        public IListMember AddListMember()
        {
            var member = CreateListMember();
            Add(member);
            return member;
        }

        public IListMember AddListMember(IListMember member)
        {
            Add(member);
            return member;
        }

        public virtual IListMember CreateListMember()
        {
            return new ListMember(this);
        }

        public new void Add(IListMember member)
        {
            if (member.Owner == null)
                member.Owner = this;
            base.Add(member);
        }

        public new void Sort()
        {
            base.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }

        public virtual string GetColumnText(int index, int column)
        {
            if (index < 0 || index >= Count)
                return string.Empty;
            var member = this[index];
            switch (column)
            {
                case 0:
                    return member.DisplayText ?? member.Name;
                case 1:
                    return member.MemberType.ToString();
                case 2:
                    return member.DataType;
                default:
                    return member.GetParamText(UseHtmlFormatting);
            }
        }

        public virtual string GetDescription(int index)
        {
            return index >= 0 && index < Count ? this[index].Description : string.Empty;
        }

        public virtual int GetImageIndex(int index)
        {
            return index >= 0 && index < Count ? this[index].ImageIndex : -1;
        }
    }

    /// <summary>
    /// A parameter tip: one item per overload, shown with its parameters.
    /// </summary>
    public class ParameterInfo : ListMembers, IParameterInfo
    {
        public int CurrentParamIndex { get; set; }

        public override string GetColumnText(int index, int column)
        {
            if (column == 0 && index >= 0 && index < Count)
            {
                var member = this[index];
                return member.Name + member.GetParamText(UseHtmlFormatting);
            }

            return base.GetColumnText(index, column);
        }
    }

    /// <summary>
    /// A description tip.
    /// </summary>
    public class QuickInfo : ListMembers, IQuickInfo
    {
        private readonly int imageIndex;

        public QuickInfo()
            : this(-1)
        {
        }

        public QuickInfo(int imageIndex)
        {
            this.imageIndex = imageIndex;
        }

        public string Text { get; set; } = string.Empty;

        public string Symbol { get; set; } = string.Empty;

        public bool CanEvaluateSymbol { get; set; }

        public override string GetColumnText(int index, int column)
        {
            return Count == 0 ? Text : base.GetColumnText(index, column);
        }

        public override int GetImageIndex(int index)
        {
            return Count == 0 ? imageIndex : base.GetImageIndex(index);
        }
    }

    /// <summary>
    /// A brace to insert: <see cref="Brace"/> holds the text, with the caret symbol where the caret goes.
    /// </summary>
    public class BraceInfo : ICodeCompletionProvider
    {
        /// <summary>A brace has no items to list.</summary>
        public System.Collections.IEnumerator GetEnumerator() => System.Linq.Enumerable.Empty<IListMember>().GetEnumerator();

        public string Brace { get; set; } = string.Empty;

        public object Images { get; set; }

        public int SelIndex { get; set; }

        public bool UseHtmlFormatting { get; set; }

        public int Count => 1;

        public string GetColumnText(int index, int column) => Brace;

        public string GetDescription(int index) => string.Empty;

        public int GetImageIndex(int index) => -1;
    }
}

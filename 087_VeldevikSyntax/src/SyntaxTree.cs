using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common;
using Range = Veldevik.Common.Range;

namespace Veldevik.Syntax
{
    /// <summary>
    /// Flags of a syntax node.
    /// </summary>
    [Flags]
    public enum SyntaxNodeOptions
    {
        None = 0,
        IsDeclaration = 1,
        IsStatic = 2,
        IsLocal = 4,
        IsAttribute = 8,
        DesignTimeVisible = 16,
        Name = 32,
        LocalName = 64,
        DoubleClickable = 128,
        AllowSemicolon = 256,
        AllowComma = 512,
        AllowColon = 1024,
    }

    /// <summary>
    /// Kind of a syntax error.
    /// </summary>
    public enum SyntaxErrorType
    {
        Error,
        Warning,
        Hint,
        Information,
        Expected,
        CompileTimeFatal,
    }

    /// <summary>
    /// A named value attached to a syntax node.
    /// </summary>
    public interface ISyntaxAttribute
    {
        string Name { get; set; }

        object Value { get; set; }

        Point Position { get; set; }

        /// <summary>The text the attribute covers; it starts at <see cref="Position"/>.</summary>
        IRange Range { get; set; }
    }

    /// <summary>
    /// A named value attached to a syntax node.
    /// </summary>
    public class SyntaxAttribute : ISyntaxAttribute
    {
        public SyntaxAttribute()
        {
        }

        private IRange range = new Range();

        public SyntaxAttribute(Point position, string name, object value = null)
        {
            range = new Range(position, position);
            Name = name;
            Value = value;
        }

        public string Name { get; set; } = string.Empty;

        public object Value { get; set; }

        /// <summary>
        /// Gets or sets where the attribute starts; setting it moves the start of <see cref="Range"/>.
        /// </summary>
        public Point Position
        {
            get
            {
                return range.StartPoint;
            }

            set
            {
                range.StartPoint = value;
            }
        }

        public IRange Range
        {
            get
            {
                return range;
            }

            set
            {
                range = value ?? new Range();
            }
        }

        public override string ToString() => Name + "=" + Value;
    }

    /// <summary>
    /// A list of syntax attributes.
    /// </summary>
    public interface ISyntaxAttributes : IList<ISyntaxAttribute>
    {
    }

    /// <summary>
    /// A list of syntax attributes.
    /// </summary>
    public class SyntaxAttributes : List<ISyntaxAttribute>, ISyntaxAttributes
    {
    }

    /// <summary>
    /// A syntax error.
    /// </summary>
    public interface ISyntaxError
    {
        string Name { get; set; }

        string Description { get; set; }

        string ErrorCode { get; set; }

        SyntaxErrorType ErrorType { get; set; }

        Point Position { get; set; }

        IRange Range { get; set; }

        string FileName { get; set; }

        object Data { get; set; }
    }

    /// <summary>
    /// A syntax error: what was found (<see cref="Name"/>) where, and what is wrong (<see cref="Description"/>).
    /// </summary>
    public class SyntaxError : ISyntaxError
    {
        private IRange range = new Range();

        public SyntaxError()
        {
        }

        public SyntaxError(Point position, string name, string description)
            : this(position, new Point(position.X + Math.Max(1, name?.Length ?? 0), position.Y), name, description)
        {
        }

        public SyntaxError(Point position, Point endPosition, string name, string description)
        {
            range = new Range(position, endPosition);
            Name = name;
            Description = description;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ErrorCode { get; set; }

        public SyntaxErrorType ErrorType { get; set; }

        /// <summary>
        /// Gets or sets where the error starts; setting it moves the start of <see cref="Range"/>.
        /// </summary>
        public Point Position
        {
            get
            {
                return range.StartPoint;
            }

            set
            {
                range.StartPoint = value;
            }
        }

        public IRange Range
        {
            get
            {
                return range;
            }

            set
            {
                range = value ?? new Range();
            }
        }

        public string FileName { get; set; }

        public object Data { get; set; }

        public override string ToString() => string.Format("{0} {1}: {2}", Position, Name, Description);
    }

    /// <summary>
    /// A node of the syntax tree.
    /// </summary>
    public interface ISyntaxNode
    {
        string Name { get; set; }

        int NodeType { get; set; }

        Point Position { get; set; }

        IRange Range { get; set; }

        SyntaxNodeOptions Options { get; set; }

        ISyntaxNode Parent { get; set; }

        IList<ISyntaxNode> ChildList { get; }

        bool HasChildren { get; }

        int ChildCount { get; }

        IList<ISyntaxAttribute> AttributeList { get; }

        bool HasAttributes { get; }

        IList<ISyntaxError> ErrorList { get; }

        bool HasErrors { get; }

        int Level { get; }

        /// <summary>The place of the node among its parent's children (-1 without a parent).</summary>
        int Index { get; }

        object Tag { get; set; }

        ISyntaxNode AddChild(ISyntaxNode node);

        void AddAttribute(ISyntaxAttribute attribute);

        void AddAttributes(IList<ISyntaxAttribute> attributes);

        void AddError(ISyntaxError error);

        ISyntaxAttribute FindAttribute(string name);

        /// <summary>Gives the text of the attribute's value, or null when the node has no such attribute.</summary>
        string GetAttrValue(string name);

        /// <summary>
        /// Finds the first child of the node type.
        /// </summary>
        ISyntaxNode FindNode(int nodeType);

        /// <summary>
        /// Finds the first child of the node type, or also deeper descendants when <paramref name="recursive"/> is true.
        /// </summary>
        ISyntaxNode FindNode(int nodeType, bool recursive);

        /// <summary>
        /// Finds the innermost node whose range holds the position.
        /// </summary>
        ISyntaxNode GetNodeAt(Point position);

        void Clear();
    }

    /// <summary>
    /// A node of the syntax tree.
    /// </summary>
    public class SyntaxNode : ISyntaxNode
    {
        private List<ISyntaxNode> childList;
        private List<ISyntaxAttribute> attributeList;
        private List<ISyntaxError> errorList;
        private IRange range = new Range();

        public SyntaxNode()
        {
        }

        public SyntaxNode(Point position, string name, int nodeType)
            : this(position, name, nodeType, SyntaxNodeOptions.None)
        {
        }

        public SyntaxNode(Point position, string name, int nodeType, SyntaxNodeOptions options)
        {
            range = new Range(position, position);
            Name = name ?? string.Empty;
            NodeType = nodeType;
            Options = options;
        }

        public string Name { get; set; } = string.Empty;

        public int NodeType { get; set; }

        /// <summary>
        /// Gets or sets where the node starts; setting it moves the start of <see cref="Range"/>.
        /// </summary>
        public Point Position
        {
            get
            {
                return range.StartPoint;
            }

            set
            {
                range.StartPoint = value;
            }
        }

        public IRange Range
        {
            get
            {
                return range;
            }

            set
            {
                range = value ?? new Range();
            }
        }

        public SyntaxNodeOptions Options { get; set; }

        public ISyntaxNode Parent { get; set; }

        public IList<ISyntaxNode> ChildList => childList ?? (childList = new List<ISyntaxNode>());

        public bool HasChildren => childList != null && childList.Count > 0;

        public int ChildCount => childList?.Count ?? 0;

        public IList<ISyntaxAttribute> AttributeList => attributeList ?? (attributeList = new List<ISyntaxAttribute>());

        public bool HasAttributes => attributeList != null && attributeList.Count > 0;

        public IList<ISyntaxError> ErrorList => errorList ?? (errorList = new List<ISyntaxError>());

        public bool HasErrors => errorList != null && errorList.Count > 0;

        public int Level => Parent == null ? 0 : Parent.Level + 1;

        public int Index => Parent == null || !Parent.HasChildren ? -1 : Parent.ChildList.IndexOf(this);

        public object Tag { get; set; }

        public virtual ISyntaxNode AddChild(ISyntaxNode node)
        {
            if (node != null)
            {
                node.Parent = this;
                ChildList.Add(node);
            }

            return node;
        }

        public virtual void AddAttribute(ISyntaxAttribute attribute)
        {
            if (attribute != null)
                AttributeList.Add(attribute);
        }

        public virtual void AddAttributes(IList<ISyntaxAttribute> attributes)
        {
            if (attributes == null)
                return;
            foreach (var attribute in attributes)
                AddAttribute(attribute);
        }

        public virtual void AddError(ISyntaxError error)
        {
            if (error != null)
                ErrorList.Add(error);
        }

        public ISyntaxAttribute FindAttribute(string name)
        {
            if (attributeList != null)
            {
                foreach (var attribute in attributeList)
                {
                    if (attribute.Name == name)
                        return attribute;
                }
            }

            return null;
        }

        public string GetAttrValue(string name)
        {
            return FindAttribute(name)?.Value?.ToString();
        }

        public ISyntaxNode FindNode(int nodeType)
        {
            return FindNode(nodeType, false);
        }

        public ISyntaxNode FindNode(int nodeType, bool recursive)
        {
            if (childList == null)
                return null;
            foreach (var child in childList)
            {
                if (child.NodeType == nodeType)
                    return child;
            }

            if (recursive)
            {
                foreach (var child in childList)
                {
                    var found = child.FindNode(nodeType, true);
                    if (found != null)
                        return found;
                }
            }

            return null;
        }

        public ISyntaxNode GetNodeAt(Point position)
        {
            if (childList != null)
            {
                foreach (var child in childList)
                {
                    if (SyntaxTree.Contains(child.Range, position))
                        return child.GetNodeAt(position) ?? child;
                }
            }

            return Parent == null || SyntaxTree.Contains(Range, position) ? this : null;
        }

        public virtual void Clear()
        {
            childList?.Clear();
            attributeList?.Clear();
            errorList?.Clear();
        }

        public override string ToString() => Name;
    }

    /// <summary>
    /// The syntax tree a parser builds: <see cref="Root"/> and a stack of open nodes whose top is <see cref="Current"/>.
    /// </summary>
    public interface ISyntaxTree
    {
        ISyntaxNode Root { get; set; }

        ISyntaxNode Current { get; }

        int StackCount { get; }

        void Push(ISyntaxNode node);

        ISyntaxNode Pop();

        /// <summary>
        /// Closes open nodes until <paramref name="count"/> remain open.
        /// </summary>
        void PopTo(int count);

        void Clear();

        ISyntaxNode GetNodeAt(Point position);
    }

    /// <summary>
    /// The syntax tree a parser builds.
    /// </summary>
    public class SyntaxTree : ISyntaxTree
    {
        private readonly List<ISyntaxNode> stack = new List<ISyntaxNode>();
        private ISyntaxNode root;

        public SyntaxTree()
        {
            root = new SyntaxNode();
        }

        public ISyntaxNode Root
        {
            get
            {
                return root;
            }

            set
            {
                root = value ?? new SyntaxNode();
                stack.Clear();
            }
        }

        public ISyntaxNode Current => stack.Count > 0 ? stack[stack.Count - 1] : root;

        public int StackCount => stack.Count;

        public void Push(ISyntaxNode node)
        {
            stack.Add(node);
        }

        public ISyntaxNode Pop()
        {
            if (stack.Count == 0)
                return root;
            var node = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            return node;
        }

        public void PopTo(int count)
        {
            while (stack.Count > Math.Max(0, count))
                stack.RemoveAt(stack.Count - 1);
        }

        public virtual void Clear()
        {
            stack.Clear();
            root.Clear();
            root.Name = string.Empty;
            root.NodeType = 0;
            root.Range = new Range();
        }

        public ISyntaxNode GetNodeAt(Point position)
        {
            return root.GetNodeAt(position);
        }

        /// <summary>
        /// Whether the position lies in the range (start inclusive, end inclusive).
        /// </summary>
        public static bool Contains(IRange range, Point position)
        {
            if (range == null)
                return false;
            Point s = range.StartPoint;
            Point e = range.EndPoint;
            bool afterStart = position.Y > s.Y || (position.Y == s.Y && position.X >= s.X);
            bool beforeEnd = position.Y < e.Y || (position.Y == e.Y && position.X <= e.X);
            return afterStart && beforeEnd;
        }
    }
}

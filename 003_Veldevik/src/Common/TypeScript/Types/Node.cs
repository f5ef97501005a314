/*
 * Wraps a TypeScript compiler node reached through a ClearScript dynamic object and exposes its
 * text, span, kind, name, decorators, parent and children as .NET values. Each property asks the
 * JS node once and then caches the result, so later reads do not cross into the script engine
 * again. The second constructor builds a node from plain values with no JS node behind it.
 * Children are created with this node as their parent, and decorators and lazily found parents
 * start without one. Equality compares kind, text, span and child count rather than identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Veldevik.Common.TypeScript.Native;

using Microsoft.ClearScript;

namespace Veldevik.Common.TypeScript.Types
{
    public class Node
    {
        /// <summary>
        /// Set by the constructor or found later through getSourceFile(); passed to getText,
        /// getStart and getChildren.
        /// </summary>
        private dynamic jsSourceFile;

        /// <summary>
        /// A null or missing value means the property has not been read yet.
        /// </summary>
        private string text;
        private int? start;
        private int? end;
        private SyntaxKind? kind;

        /// <summary>
        /// Separate flag because a null parent can mean either not yet looked up or no parent in
        /// the tree.
        /// </summary>
        private bool parentEvaluated;
        private Node parent;

        private IReadOnlyCollection<Node> children;

        /// <summary>
        /// Like parentEvaluated, this keeps a node without a name from querying JS on every read.
        /// </summary>
        private bool nameEvaluated;
        private NodeName name;

        private IReadOnlyList<Node> decorators;

        public Node(dynamic jsNode, dynamic jsSourceFile, Node parent)
        {
            JsNode = jsNode;
            this.jsSourceFile = jsSourceFile;
            this.parent = parent;
        }

        /// <summary>
        /// Sets every cached field up front, including the name, so these properties never read
        /// JsNode.
        /// </summary>
        public Node(string text, int start, int end, SyntaxKind kind, IEnumerable<Node> children, NodeName name)
        {
            this.text = text;
            this.start = start;
            this.end = end;
            this.kind = kind;
            this.children = children == null ? null : children.ToArray();
            this.name = name;
            nameEvaluated = true;
        }

        public NodeName Name
        {
            get
            {
                // name.escapedText is read only when the JS name is not Undefined; otherwise Name
                // stays null.
                if (!nameEvaluated)
                {
                    dynamic name = JsNode.name;
                    if (!(name is Undefined))
                        this.name = new NodeName(name.escapedText);
                    nameEvaluated = true;
                }
                return this.name;
            }
        }

        public IReadOnlyList<Node> Decorators
        {
            get
            {
                if (decorators == null)
                    decorators = ((IEnumerable<Node>)ParserProxyHelpers.JsArrayToEnumerable(JsNode.decorators, new Func<dynamic, Node>(x => new Node(x, null, null)))).ToArray();
                return decorators;
            }
        }

        public string Text
        {
            get
            {
                if (text == null)
                    text = (string)JsNode.getText(JsSourceFile);
                return text;
            }
        }

        public int Start
        {
            get
            {
                if (!start.HasValue)
                    start = JsNode.getStart(JsSourceFile, null);
                return start.Value;
            }
        }

        public int End
        {
            get
            {
                if (!end.HasValue)
                    end = JsNode.getEnd();
                return end.Value;
            }
        }

        public SyntaxKind Kind
        {
            get
            {
                // The JS numeric kind is cast to int first, then to the enum.
                if (!kind.HasValue)
                    kind = (SyntaxKind)(int)JsNode.kind;
                return kind.Value;
            }
        }

        dynamic JsSourceFile
        {
            get
            {
                if (jsSourceFile == null)
                    jsSourceFile = JsNode.getSourceFile();
                return jsSourceFile;
            }
        }

        public Node Parent
        {
            get
            {
                // A parent given to the constructor or setter is returned without touching JS.
                if (parent != null)
                    return parent;
                if (!parentEvaluated)
                {
                    dynamic jsParent = JsNode.parent;
                    if (!(jsParent is Undefined))
                        parent = new Node(jsParent, JsSourceFile, null);
                    parentEvaluated = true;
                }
                return parent;
            }

            set
            {
                // Marking it evaluated means assigning null is final; the getter will not look up
                // the JS parent afterwards.
                parent = value;
                parentEvaluated = true;
            }
        }

        public IReadOnlyCollection<Node> Children
        {
            get
            {
                if (children == null)
                    children = ((IEnumerable<Node>)ParserProxyHelpers.JsArrayToEnumerable(JsNode.getChildren(JsSourceFile),
                        new Func<dynamic, Node>(x => new Node(x, JsSourceFile, this)))).ToArray();
                return children;
            }
        }

        internal dynamic JsNode { get; }

        public override bool Equals(object obj)
        {
            if (obj is Node n)
            {
                // Children are compared only by count, not element by element.
                return n.Kind == Kind && n.Text == Text && n.Start == Start && n.End == End &&
                    n.Children.Count == Children.Count;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Uses the same fields as Equals except the child count, so equal nodes get equal
            // hashes.
            return HashCodeHelper.CombineHashCodesForObjects(Text, Kind, Start, End);
        }

        public class NodeName
        {
            public NodeName(string escapedText)
            {
                EscapedText = escapedText;
            }

            public string EscapedText { get; }
        }
    }
}

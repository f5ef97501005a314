/*
 * Immutable syntax node record: name, start and end offsets, syntax kind, text and child nodes.
 */
using System;

namespace Veldevik.Common.TypeScript.Types
{
    public class NodeData
    {
        public NodeData(string name, int start, int end, SyntaxKind kind, string text, NodeData[] children)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            Name = name;
            Start = start;
            End = end;
            Kind = kind;
            Text = text;
            // Children is kept as the given array, not copied, and may be null; only name is
            // checked.
            Children = children;
        }

        public string Name { get; }

        public int Start { get; }

        public int End { get; }

        public SyntaxKind Kind { get; }

        public string Text { get; }

        public NodeData[] Children { get; }
    }
}

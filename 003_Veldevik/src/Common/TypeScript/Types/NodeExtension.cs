/*
 * Searches a tree of syntax nodes, either for the node covering a character position or for the
 * first node of given kinds. Position searches go down one level at a time: FindLast
 * binary-searches each node's children with NodeComparer, which counts a child as equal when it
 * contains the position, so children must be ordered by start. Kind-only searches scan children
 * one by one and recurse. The public FindNode overloads wrap the internal DoFindNode methods, with
 * a new comparer for each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
	public static class NodeExtension
    {
		public static Node FindNode(this Node root, int pos, bool recursive = true)
		{
			return root.DoFindNode(pos, new NodeComparer(), recursive);
		}

		public static Node FindNode(
			this Node root, int pos, SyntaxKind[] kinds, bool recursive = true)
		{
			return root.DoFindNode(pos, kinds, new NodeComparer(), recursive);
		}

		public static Node FindNode(this Node root, SyntaxKind[] kinds, bool recursive = true)
		{
			return root.DoFindNode(kinds, recursive);
		}

		public static Node FindNode(this Node root, SyntaxKind kind, bool recursive = true)
		{
			return root.FindNode(new [] { kind }, recursive);
		}

		/// <summary>
		/// Binary search that keeps moving right after a match, so among equal elements it reports
		/// the last one; with no match, index is lowerBound, the insertion point. Example: children
		/// spanning 0–5 and 5–9 both contain a probe at 5, and the search ends on index 1.
		/// </summary>
		public static bool FindLast(
			this IReadOnlyCollection<Node> nodes, Node obj, out int index, 
			IComparer<Node> comparer)
		{
			var lowerBound = 0;
			var upperBound = nodes.Count - 1;

			var middle = lowerBound;

			var result = 0;
			var found = false;
			var idx = 0;

			while (lowerBound <= upperBound)
			{
				middle = (lowerBound + upperBound) >> 1;

				result = comparer.Compare(nodes.ElementAt(middle), obj);

				if (result > 0)
				{
					upperBound = middle - 1;
				}
				else
				{
					lowerBound = middle + 1;

					if (result == 0)
					{
						idx = middle;

						found = true;
					}
				}
			}

			index = found ? idx : lowerBound;

			return found;
		}

		/// <summary>
		/// Returns the deepest node on the path of containing children, or root itself when no
		/// child contains pos, even if root doesn't. With recursive false it returns only the
		/// direct child of root, or null.
		/// </summary>
		internal static Node DoFindNode(
			this Node root, int pos, IComparer<Node> comparer, bool recursive)
		{
			var node = root;
			Node best = null;

			// A zero-width probe at pos; the comparer reads only Start and End, so the other
			// arguments don't change the search.
			var findObj = new Node(string.Empty, pos, pos, SyntaxKind.Unknown, null, null);

			while (node != null)
			{
				best = node;

				if (node.Children != null)
				{
					var exists = node.Children.FindLast(findObj, out int index, comparer);

					node = exists ? node.Children.ElementAt(index) : null;

					if (!recursive)
					{
						return node;
					}
				}
				else
				{
					break;
				}
			}

			return best;
		}

		/// <summary>
		/// Like the position search, but best moves only to non-root nodes whose kind is listed, so
		/// the result is the deepest listed node on the containing path, or null.
		/// </summary>
		internal static Node DoFindNode(this Node root, int pos, SyntaxKind[] kinds,
			IComparer<Node> comparer, bool recursive)
		{
			var node = root;
			Node best = null;

			// kinds[0] only fills the probe, and an empty array throws here.
			var findObj = new Node(string.Empty, pos, pos, kinds[0], null, null);

			while (node != null)
			{
				if (node != root && kinds.Contains(node.Kind))
				{
					best = node;
				}

				if (node.Children != null)
				{
					var exists = node.Children.FindLast(findObj, out int index, comparer);

					node = exists ? node.Children.ElementAt(index) : null;

					if (!recursive)
					{
						if (node == null || !kinds.Contains(node.Kind))
						{
							return null;
						}

						return node;
					}
				}
				else
				{
					break;
				}
			}

			return best;
		}

		/// <summary>
		/// Checks every direct child before recursing into any, then goes down child by child in
		/// order and returns the first hit; root's own kind is never tested.
		/// </summary>
		internal static Node DoFindNode(this Node root, SyntaxKind[] kinds,
			bool recursive)
		{
			if (root.Children != null)
			{
				foreach (var child in root.Children)
				{
					if (kinds.Contains(child.Kind))
					{
						return child;
					}
				}

				if (recursive)
				{
					foreach (var child in root.Children)
					{
						var node = child.DoFindNode(kinds, recursive);

						if (node != null)
						{
							return node;
						}
					}
				}
			}

			return null;
		}

        /// <summary>
        /// x is the stored child and y the probe: 0 when y lies inside x, ends included; otherwise
        /// 1 if the child starts after the probe, else -1. FindLast depends on this argument order.
        /// </summary>
        internal class NodeComparer : IComparer<Node>
        {
            public int Compare(Node x, Node y)
            {
                if (y.Start >= x.Start && y.End <= x.End)
                {
                    return 0;
                }

                if (x.Start > y.Start)
                {
                    return 1;
                }

                return -1;
            }
        }
    }
}

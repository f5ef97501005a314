using System.Linq;
using Veldevik.Common.TypeScript.Types;

namespace Veldevik.FormDesigner.TypeScript
{
    /// <summary>
    /// This class extends syntax tree node functionality.
    /// </summary>
    public static class NodeExtensions
    {
        /// <summary>
        /// Gets the base type clause node if this is a derived type declaration node [e.g, for
        /// "class MyClass extends BaseClass", it returns the node for "extends BaseClass"].
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static Node GetBaseNode(this Node node)
        {
            // The third argument is passed as true here but false in GetName and GetTypeName, so
            // the two searches are configured differently.
            return NodeExtension.FindNode(node, SyntaxKind.HeritageClause, true);
        }

        /// <summary>
        /// Gets the name of this node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string GetName(this Node node)
        {
            // An identifier or a qualified name both count as the name; an empty string is
            // returned when neither is found.
            var result = NodeExtension.FindNode(node, new[] { SyntaxKind.Identifier, SyntaxKind.QualifiedName }, false);
            return result == null ? string.Empty : result.Text;
        }

        /// <summary>
        /// Gets the type name of this node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string GetTypeName(this Node node)
        {
            var result = NodeExtension.FindNode(node, SyntaxKind.TypeReference, false);
            return result == null ? string.Empty : result.Text;
        }

        /// <summary>
        /// Finds the argument list node. This node contains a list of expression argument nodes.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static Node FindArgumentList(this Node node)
        {
            if (node.Children == null)
            {
                return null;
            }

            // Only a syntax list that comes directly after an open parenthesis is the argument
            // list; any other token between them resets the flag.
            var isParen = false;
            foreach (var child in node.Children)
            {
                if (child.Kind == SyntaxKind.SyntaxList && isParen)
                {
                    return child;
                }

                isParen = child.Kind == SyntaxKind.OpenParenToken;
            }

            return null;
        }

        /// <summary>
        /// Finds an array element list. This node contains a list of expression elements.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static Node FindArrayList(this Node node)
        {
            if (node.Children == null)
            {
                return null;
            }

            // Same scan as FindArgumentList, but the list must directly follow an open bracket.
            var isParen = false;
            foreach (var child in node.Children)
            {
                if (child.Kind == SyntaxKind.SyntaxList && isParen)
                {
                    return child;
                }

                isParen = child.Kind == SyntaxKind.OpenBracketToken;
            }

            return null;
        }

        /// <summary>
        /// Finds the syntax list right after an open parenthesis, but only when a parameter node is
        /// found within it; otherwise returns null rather than looking for a later list.
        /// </summary>
        public static Node FindParamList(this Node node)
        {
            if (node.Children == null)
            {
                return null;
            }

            var isParen = false;
            foreach (var child in node.Children)
            {
                if (child.Kind == SyntaxKind.SyntaxList && isParen)
                {
                    return NodeExtension.FindNode(child, SyntaxKind.Parameter, true) == null ? null : child;
                }

                isParen = child.Kind == SyntaxKind.OpenParenToken;
            }

            return null;
        }

        public static Node FindLast(this Node node, SyntaxKind syntaxKind)
        {
            Node result;
            // Scans children from the end so the last match of the kind is returned; null
            // children yield no match.
            for (var i = (node.Children?.Count ?? 0) - 1; i >= 0; i--)
            {
                result = node.Children.ElementAt(i);
                if (result.Kind == syntaxKind)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the last child node of this node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public static Node GetLastChild(this Node node, bool recursive)
        {
            // With recursive set, this descends through last children to the deepest trailing
            // node; a node without children returns itself, never null.
            var result = node.Children?.LastOrDefault();
            if (recursive && result != null)
            {
                result = GetLastChild(result, recursive);
            }

            return result ?? node;
        }

        public static Node FindMemberName(this Node node)
        {
            // The last identifier among the direct children is taken as the member name, e.g. the
            // final name of a qualified access.
            return FindLast(node, SyntaxKind.Identifier);
        }
    }
}

using System.Linq;
using Veldevik.Common.TypeScript.Types;

#nullable enable

namespace Veldevik.FormDesigner.TypeScript
{
    /// <summary>
    /// Provides extension methods for nodes.
    /// </summary>
    public static class NodeExtensions
    {
        /// <summary>
        /// Gets the base node of the node.
        /// </summary>
        /// <param name="node">The node to get the base node of.</param>
        /// <returns>
        /// The base node of the node.
        /// </returns>
        public static Node? GetBaseNode(this Node node)
        {
            // Searched recursively, so a heritage clause nested at any depth counts, and the first
            // one found is returned.
            return node.FindNode(SyntaxKind.HeritageClause, recursive: true);
        }

        /// <summary>
        /// Gets the name of the node.
        /// </summary>
        /// <param name="node">The node to get the name of.</param>
        /// <returns>
        /// The name of the node.
        /// </returns>
        public static string GetName(this Node node)
        {
            // Only direct children are searched, and the first identifier or qualified name wins.
            var result = node.FindNode(new[] { SyntaxKind.Identifier, SyntaxKind.QualifiedName }, recursive: false);
            if (result == null)
                return string.Empty;
            return result.Text;
        }

        /// <summary>
        /// Gets the name of the type declaration of the node.
        /// </summary>
        /// <param name="node">The node to get the name of.</param>
        /// <returns>
        /// The name of the node.
        /// </returns>
        public static string GetTypeName(this Node node)
        {
            // Only a direct type reference child counts; an empty string stands for no type.
            return node.FindNode(SyntaxKind.TypeReference, recursive: false)?.Text ?? string.Empty;
        }

        /// <summary>
        /// Finds the argument list of a call expression node.
        /// </summary>
        /// <param name="node">The node to find the argument list of.</param>
        /// <returns>
        /// The found argument list node, or <c>null</c> if no node was found.
        /// </returns>
        public static Node? FindArgumentList(this Node node)
        {
            // The list counts only when the child right before it is the opening parenthesis; any
            // other child in between resets the flag.
            if (node.Children != null)
            {
                bool comma = false;
                foreach (var item in node.Children!)
                {
                    if ((item.Kind == SyntaxKind.SyntaxList) &&
                        comma
                        )
                        return item;
                    // Only the direct predecessor matters, so each child overwrites the flag.
                    comma = item.Kind == SyntaxKind.OpenParenToken;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the array list of a array literal expression node.
        /// </summary>
        /// <param name="node">The node to find the array list of.</param>
        /// <returns>
        /// The found array list node, or <c>null</c> if no node was found.
        /// </returns>
        public static Node? FindArrayList(this Node node)
        {
            if (node.Children != null)
            {
                bool comma = false;
                foreach (var item in node.Children!)
                {
                    if ((item.Kind == SyntaxKind.SyntaxList) &&
                        comma
                        )
                        return item;
                    // Same rule as the argument list, keyed on the opening bracket.
                    comma = item.Kind == SyntaxKind.OpenBracketToken;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the parameter list of a call expression node.
        /// </summary>
        /// <param name="node">The node to find the parameter list of.</param>
        /// <returns>
        /// The found parameter list node, or <c>null</c> if no node was found.
        /// </returns>
        public static Node? FindParamList(this Node node)
        {
            if (node.Children != null)
            {
                bool comma = false;
                foreach (var item in node.Children!)
                {
                    if ((item.Kind == SyntaxKind.SyntaxList) &&
                        comma
                        )
                    {
                        // The first list after the parenthesis decides the result: if it holds no
                        // parameter, the search stops with null.
                        if (item.FindNode(SyntaxKind.Parameter, recursive: true) is not null)
                            return item;
                        else return null;
                    }

                    comma = item.Kind == SyntaxKind.OpenParenToken;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the last child node matching the specified kind.
        /// </summary>
        /// <param name="node">The node to search.</param>
        /// <param name="syntaxKind">The kind of node to search for.</param>
        /// <returns>
        /// The node for the specified kind, or <c>null</c> if no node was found.
        /// </returns>
        public static Node? FindLast(this Node node, SyntaxKind syntaxKind)
        {
            // Null children yield no match, as in the other finders; the loop runs from the end
            // so the first match is the last of that kind.
            for (int i = (node.Children?.Count ?? 0) - 1; i >= 0; i--)
            {
                var item = node.Children!.ElementAt(i);
                if (item.Kind == syntaxKind)
                    return item;
            }

            return default;
        }

        /// <summary>
        /// Gets the last child node.
        /// </summary>
        /// <param name="node">The node to get the last child node of.</param>
        /// <param name="recursive">If set to <c>true</c> the search is done recursively.</param>
        /// <returns>
        /// The found node, or <c>null</c> if no node was found.
        /// </returns>
        public static Node GetLastChild(this Node node, bool recursive)
        {
            // With recursive set, this descends through last children to the deepest trailing
            // node, and a leaf returns itself, so the result is never null.
            var item = node.Children?.LastOrDefault();
            if (recursive && (item != null))
                item = GetLastChild(item, recursive);

            return item ?? node;
        }

        /// <summary>
        /// Finds the member name.
        /// </summary>
        /// <param name="node">The node to search.</param>
        /// <returns>
        /// The node for the specified kind, or <c>null</c> if no node was found.
        /// </returns>
        public static Node? FindMemberName(this Node node)
        {
            // The last identifier child is taken, so in a qualified access the member after the
            // final dot wins over the object names before it.
            return node.FindLast(SyntaxKind.Identifier);
        }
    }
}

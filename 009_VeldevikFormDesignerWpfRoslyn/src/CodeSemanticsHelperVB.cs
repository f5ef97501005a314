/*
 * Gives the Visual Basic designer two facts about a user code file: where its leading header
 * trivia ends, and the namespace-qualified name of the form class. Both parse the code with
 * ParseUserCode. The header offset comes from a syntax walker that records trivia ends as it meets
 * class and namespace blocks. The class name depends on FindUserFormClassDefinition to pick the
 * form class.
 */
using System.IO;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System.Linq;
using Veldevik.Common;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Veldevik.FormDesigner.Wpf.Roslyn
{
    /// <summary>
    /// Contains methods that enable Visual Basic form designer
    /// to access code file semantics.
    /// </summary>
    internal static partial class CodeSemanticsHelperVB
    {
        /// <summary>
        /// Walks only as deep as the first namespace or class block that has leading trivia; blocks
        /// without trivia are descended into, so a class nested in a trivia-free namespace is still
        /// checked.
        /// </summary>
        private class HeaderCommentsWalker : VisualBasicSyntaxWalker
        {
            /// <summary>
            /// Stays 0 when no visited block has leading trivia; otherwise it holds an absolute
            /// position in the parsed text, taken from the last block recorded.
            /// </summary>
            public int HeaderCommentsEndOffset { get; private set; }

            public override void VisitClassBlock(ClassBlockSyntax node)
            {
                if (!TryGetLeadingComments(node))
                    base.VisitClassBlock(node);
            }

            public override void VisitNamespaceBlock(NamespaceBlockSyntax node)
            {
                if (!TryGetLeadingComments(node))
                    base.VisitNamespaceBlock(node);
            }

            /// <summary>
            /// Any trivia counts, including plain whitespace or blank lines, not only comments;
            /// returning true stops the walk from entering that block's children.
            /// </summary>
            private bool TryGetLeadingComments(VisualBasicSyntaxNode node)
            {
                if (node.HasLeadingTrivia)
                {
                    HeaderCommentsEndOffset = node.GetLeadingTrivia().FullSpan.End;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the offset after the code's header comment (if any).
        /// </summary>
        internal static int GetCodeHeaderCommentEndOffset(string code)
        {
            var tree = ParseUserCode(code);
            var walker = new HeaderCommentsWalker();
            walker.Visit(tree.GetRoot());
            return walker.HeaderCommentsEndOffset;
        }

        internal static VisualBasicSyntaxTree ParseUserCode(string code)
        {
            // The cast is needed because ParseText is declared to return the base SyntaxTree type.
            return (VisualBasicSyntaxTree)VisualBasicSyntaxTree.ParseText(SourceText.From(code));
        }

        internal static string GetDesignedClassName(string userCodeFileName)
        {
            var userCode = File.ReadAllText(userCodeFileName);
            var tree = ParseUserCode(userCode);
            var designedClass = FindUserFormClassDefinition(tree);
            if (designedClass == null)
                return string.Empty;
            var sb = new StringBuilder();
            // Only the directly enclosing namespace is prefixed, so for "Namespace A.B" containing
            // Class Form1 the result is "A.B.Form1", and the names of any outer namespaces are
            // left out.
            if (designedClass.Parent is NamespaceBlockSyntax ns)
                sb.AppendFormat("{0}.", GetIdentifierName(ns.NamespaceStatement.Name));
            sb.Append(designedClass.ClassStatement.Identifier.ValueText);
            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds a dotted name recursively: for A.B.C the Left part A.B is resolved first, then
        /// ".C" is appended.
        /// </summary>
        private static string GetIdentifierName(TypeSyntax node)
        {
            switch (node.Kind())
            {
                case SyntaxKind.IdentifierName:
                    return (node as IdentifierNameSyntax).Identifier.Text;
                case SyntaxKind.QualifiedName:
                    var qualifiedName = node as QualifiedNameSyntax;
                    return GetIdentifierName(qualifiedName.Left) + "." + GetIdentifierName(qualifiedName.Right);
                case SyntaxKind.PredefinedType:
                    return (node as PredefinedTypeSyntax).Keyword.ValueText;
                default:
                    // Any other kind falls back to the node's raw source text.
                    return node.GetText().ToString();
            }
        }
    }
}

/*
 * C# syntax helpers of the code explorer and the class/method combo boxes: which declarations
 * are shown (with their image), their names and display texts, and the enclosing type of a node.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Veldevik.Editor.Roslyn.Wpf
{
    public static class CSUtils
    {
        /// <summary>Adds the descendants of <paramref name="node"/> (itself excluded) whose kind is one of <paramref name="kinds"/>.</summary>
        public static void GetNodeList(IList<SyntaxNode> nodes, SyntaxNode node, SyntaxKind[] kinds)
        {
            if (node == null)
                return;
            foreach (var child in node.DescendantNodes())
            {
                if (kinds.Contains(child.Kind()))
                    nodes.Add(child);
            }
        }

        /// <summary>Whether the explorer shows the node (a declaration), and its image.</summary>
        public static bool IsValidNode(SyntaxNode node, out int imageIndex)
        {
            switch (node)
            {
                case BaseNamespaceDeclarationSyntax _: imageIndex = ExplorerImages.Namespace; return true;
                case ClassDeclarationSyntax _: imageIndex = ExplorerImages.Class; return true;
                case RecordDeclarationSyntax r: imageIndex = r.ClassOrStructKeyword.IsKind(SyntaxKind.StructKeyword) ? ExplorerImages.Struct : ExplorerImages.Class; return true;
                case StructDeclarationSyntax _: imageIndex = ExplorerImages.Struct; return true;
                case InterfaceDeclarationSyntax _: imageIndex = ExplorerImages.Interface; return true;
                case EnumDeclarationSyntax _: imageIndex = ExplorerImages.Enum; return true;
                case DelegateDeclarationSyntax _: imageIndex = ExplorerImages.Delegate; return true;
                case BaseMethodDeclarationSyntax _: imageIndex = ExplorerImages.Method; return true;
                case BasePropertyDeclarationSyntax p: imageIndex = p is EventDeclarationSyntax ? ExplorerImages.Event : ExplorerImages.Property; return true;
                case EventFieldDeclarationSyntax _: imageIndex = ExplorerImages.Event; return true;
                case FieldDeclarationSyntax f: imageIndex = f.Modifiers.Any(SyntaxKind.ConstKeyword) ? ExplorerImages.Const : ExplorerImages.Field; return true;
                case EnumMemberDeclarationSyntax _: imageIndex = ExplorerImages.Const; return true;
                default: imageIndex = -1; return false;
            }
        }

        /// <summary>The declared name (a field gives its variables' names).</summary>
        public static string GetNodeName(SyntaxNode node)
        {
            switch (node)
            {
                case BaseNamespaceDeclarationSyntax n: return n.Name.ToString();
                case BaseTypeDeclarationSyntax t: return t.Identifier.ValueText;
                case DelegateDeclarationSyntax d: return d.Identifier.ValueText;
                case MethodDeclarationSyntax m: return m.Identifier.ValueText;
                case ConstructorDeclarationSyntax c: return c.Identifier.ValueText;
                case DestructorDeclarationSyntax d: return "~" + d.Identifier.ValueText;
                case OperatorDeclarationSyntax o: return "operator " + o.OperatorToken.ValueText;
                case ConversionOperatorDeclarationSyntax co: return "operator " + co.Type;
                case PropertyDeclarationSyntax p: return p.Identifier.ValueText;
                case EventDeclarationSyntax e: return e.Identifier.ValueText;
                case IndexerDeclarationSyntax _: return "this[]";
                case BaseFieldDeclarationSyntax f: return string.Join(", ", f.Declaration.Variables.Select(v => v.Identifier.ValueText));
                case EnumMemberDeclarationSyntax em: return em.Identifier.ValueText;
                default: return string.Empty;
            }
        }

        /// <summary>The text of the node in the combo boxes: the name, with the parameter types of a method.</summary>
        public static string GetFormattedText(SyntaxNode node)
        {
            string name = GetNodeName(node);
            if (node is BaseMethodDeclarationSyntax method)
                return name + "(" + string.Join(", ", method.ParameterList.Parameters.Select(p => p.Type?.ToString() ?? p.Identifier.ValueText)) + ")";
            if (node is IndexerDeclarationSyntax indexer)
                return "this[" + string.Join(", ", indexer.ParameterList.Parameters.Select(p => p.Type?.ToString())) + "]";
            return name;
        }

        /// <summary>The class, struct or interface declaration holding <paramref name="node"/> (itself when it is one), or null.</summary>
        public static SyntaxNode GetClassNode(SyntaxNode node)
        {
            return node?.AncestorsAndSelf().FirstOrDefault(n => n is ClassDeclarationSyntax || n is StructDeclarationSyntax
                || n is InterfaceDeclarationSyntax || n is RecordDeclarationSyntax);
        }
    }
}

/*
 * Visual Basic syntax helpers of the code explorer and the class/method combo boxes (as CSUtils for C#).
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Veldevik.Editor.Roslyn.Wpf
{
    public static class VBUtils
    {
        /// <summary>Adds the descendants of <paramref name="node"/> (itself excluded) whose kind is one of <paramref name="kinds"/>.</summary>
        public static void GetNodeList(IList<SyntaxNode> nodes, SyntaxNode node, SyntaxKind[] kinds)
        {
            if (node == null)
                return;
            foreach (var child in node.DescendantNodes())
            {
                if (kinds.Contains((SyntaxKind)child.RawKind))
                    nodes.Add(child);
            }
        }

        /// <summary>Whether the explorer shows the node (a declaration block), and its image.</summary>
        public static bool IsValidNode(SyntaxNode node, out int imageIndex)
        {
            switch (node)
            {
                case NamespaceBlockSyntax _: imageIndex = ExplorerImages.Namespace; return true;
                case ClassBlockSyntax _: imageIndex = ExplorerImages.Class; return true;
                case ModuleBlockSyntax _: imageIndex = ExplorerImages.Class; return true;
                case StructureBlockSyntax _: imageIndex = ExplorerImages.Struct; return true;
                case InterfaceBlockSyntax _: imageIndex = ExplorerImages.Interface; return true;
                case EnumBlockSyntax _: imageIndex = ExplorerImages.Enum; return true;
                case DelegateStatementSyntax _: imageIndex = ExplorerImages.Delegate; return true;
                case MethodBlockBaseSyntax m when !(m is AccessorBlockSyntax): imageIndex = ExplorerImages.Method; return true;
                case PropertyBlockSyntax _: imageIndex = ExplorerImages.Property; return true;
                case PropertyStatementSyntax p when !(p.Parent is PropertyBlockSyntax): imageIndex = ExplorerImages.Property; return true;
                case EventBlockSyntax _: imageIndex = ExplorerImages.Event; return true;
                case EventStatementSyntax e when !(e.Parent is EventBlockSyntax): imageIndex = ExplorerImages.Event; return true;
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
                case NamespaceBlockSyntax n: return n.NamespaceStatement.Name.ToString();
                case TypeBlockSyntax t: return t.BlockStatement.Identifier.ValueText;
                case EnumBlockSyntax e: return e.EnumStatement.Identifier.ValueText;
                case DelegateStatementSyntax d: return d.Identifier.ValueText;
                case MethodBlockSyntax m: return m.SubOrFunctionStatement.Identifier.ValueText;
                case ConstructorBlockSyntax _: return "New";
                case OperatorBlockSyntax o: return "Operator " + o.OperatorStatement.OperatorToken.ValueText;
                case PropertyBlockSyntax p: return p.PropertyStatement.Identifier.ValueText;
                case PropertyStatementSyntax ps: return ps.Identifier.ValueText;
                case EventBlockSyntax eb: return eb.EventStatement.Identifier.ValueText;
                case EventStatementSyntax es: return es.Identifier.ValueText;
                case FieldDeclarationSyntax f: return string.Join(", ", f.Declarators.SelectMany(d => d.Names).Select(n => n.Identifier.ValueText));
                case EnumMemberDeclarationSyntax em: return em.Identifier.ValueText;
                default: return string.Empty;
            }
        }

        /// <summary>The text of the node in the combo boxes: the name, with the parameter types of a method.</summary>
        public static string GetFormattedText(SyntaxNode node)
        {
            string name = GetNodeName(node);
            if (node is MethodBlockBaseSyntax method && method.BlockStatement.ParameterList != null)
                return name + "(" + string.Join(", ", method.BlockStatement.ParameterList.Parameters.Select(p => p.AsClause?.Type.ToString() ?? p.Identifier.Identifier.ValueText)) + ")";
            return name;
        }

        /// <summary>The class, structure, module or interface block holding <paramref name="node"/> (itself when it is one), or null.</summary>
        public static SyntaxNode GetClassNode(SyntaxNode node)
        {
            return node?.AncestorsAndSelf().FirstOrDefault(n => n is TypeBlockSyntax);
        }
    }
}

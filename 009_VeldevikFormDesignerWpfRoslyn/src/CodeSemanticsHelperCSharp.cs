using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.FormDesigner.Wpf.Roslyn
{
    /// <summary>
    /// Contains methods that enable C# form designer to access code file semantics
    /// (the C# counterpart of CodeSemanticsHelperVB).
    /// </summary>
    internal static class CodeSemanticsHelperCSharp
    {
        /// <summary>
        /// Gets the offset after the code's header comment (if any): the comments and blank lines before the
        /// first token, e.g. the auto-generated header (the logic of 008's CodeSemanticsHelperCSharp).
        /// </summary>
        internal static int GetCodeHeaderCommentEndOffset(string code)
        {
            var firstToken = ParseUserCode(code).GetRoot().GetFirstToken(includeZeroWidth: true);
            return firstToken.SpanStart;
        }

        internal static CSharpSyntaxTree ParseUserCode(string code)
        {
            return (CSharpSyntaxTree)CSharpSyntaxTree.ParseText(SourceText.From(code));
        }

        /// <summary>
        /// The first class of the code-behind: the partial class the XAML's x:Class names. Null when the file
        /// declares no class.
        /// </summary>
        internal static ClassDeclarationSyntax FindUserFormClassDefinition(SyntaxTree tree)
        {
            return tree.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>().FirstOrDefault();
        }

        /// <summary>
        /// "Namespace.Class" of the code-behind's class (only a namespace directly enclosing the class adds a
        /// prefix); an empty string when the file holds no class.
        /// </summary>
        internal static string GetDesignedClassName(string userCodeFileName)
        {
            var userCode = File.ReadAllText(userCodeFileName);
            var tree = ParseUserCode(userCode);
            var designedClass = FindUserFormClassDefinition(tree);
            if (designedClass == null)
                return string.Empty;
            var sb = new StringBuilder();
            if (designedClass.Parent is BaseNamespaceDeclarationSyntax ns)
                sb.AppendFormat("{0}.", GetIdentifierName(ns.Name));
            sb.Append(designedClass.Identifier.ValueText);
            return sb.ToString();
        }

        private static string GetIdentifierName(NameSyntax node)
        {
            switch (node)
            {
                case IdentifierNameSyntax identifier:
                    return identifier.Identifier.Text;
                case QualifiedNameSyntax qualifiedName:
                    return GetIdentifierName(qualifiedName.Left) + "." + GetIdentifierName(qualifiedName.Right);
                default:
                    return node.ToString();
            }
        }
    }
}

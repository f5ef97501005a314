using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    /// <summary>
    /// Reads C# user code with Roslyn: the designed class and the length of a file's header comment.
    /// </summary>
    internal static class CodeSemanticsHelperCSharp
    {
        public static CSharpSyntaxTree ParseUserCode(string code)
        {
            return (CSharpSyntaxTree)CSharpSyntaxTree.ParseText(code ?? string.Empty);
        }

        /// <summary>
        /// The first class of the user code: the form the user code and the designer code both declare.
        /// </summary>
        public static ClassDeclarationSyntax FindUserFormClassDefinition(SyntaxTree tree)
        {
            return tree.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>().FirstOrDefault();
        }

        /// <summary>
        /// Full name ("Namespace.Class") of the first class in the file, or an empty string when it has none.
        /// </summary>
        public static string GetDesignedClassName(string userCodeFileName)
        {
            var formClass = FindUserFormClassDefinition(ParseUserCode(File.ReadAllText(userCodeFileName)));
            if (formClass == null)
                return string.Empty;

            var name = formClass.Identifier.ValueText;
            foreach (var parent in formClass.Ancestors())
            {
                if (parent is ClassDeclarationSyntax outer)
                    name = outer.Identifier.ValueText + "." + name;
                else if (parent is BaseNamespaceDeclarationSyntax ns)
                    name = ns.Name.ToString() + "." + name;
            }

            return name;
        }

        /// <summary>
        /// Length of the comments (and blank lines) before the first token, e.g. the auto-generated header.
        /// </summary>
        public static int GetCodeHeaderCommentEndOffset(string code)
        {
            var firstToken = ParseUserCode(code).GetRoot().GetFirstToken(includeZeroWidth: true);
            return firstToken.SpanStart;
        }
    }
}

using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    /// <summary>
    /// Reads Visual Basic user code with Roslyn: the designed class and the length of a file's header comment.
    /// </summary>
    internal static class CodeSemanticsHelperVB
    {
        public static VisualBasicSyntaxTree ParseUserCode(string code)
        {
            return (VisualBasicSyntaxTree)VisualBasicSyntaxTree.ParseText(code ?? string.Empty);
        }

        /// <summary>
        /// The first class of the user code: the form the user code and the designer code both declare.
        /// </summary>
        public static ClassBlockSyntax FindUserFormClassDefinition(SyntaxTree tree)
        {
            return tree.GetRoot().DescendantNodes().OfType<ClassBlockSyntax>().FirstOrDefault();
        }

        /// <summary>
        /// Full name ("Namespace.Class") of the first class in the file, or an empty string when it has none.
        /// </summary>
        public static string GetDesignedClassName(string userCodeFileName)
        {
            var formClass = FindUserFormClassDefinition(ParseUserCode(File.ReadAllText(userCodeFileName)));
            if (formClass == null)
                return string.Empty;

            var name = formClass.ClassStatement.Identifier.ValueText;
            foreach (var parent in formClass.Ancestors())
            {
                if (parent is ClassBlockSyntax outer)
                    name = outer.ClassStatement.Identifier.ValueText + "." + name;
                else if (parent is NamespaceBlockSyntax ns)
                    name = ns.NamespaceStatement.Name.ToString() + "." + name;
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

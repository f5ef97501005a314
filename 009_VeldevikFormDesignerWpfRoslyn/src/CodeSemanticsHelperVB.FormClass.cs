using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Veldevik.FormDesigner.Wpf.Roslyn
{
    /// <summary>
    /// The other half of CodeSemanticsHelperVB: finding the form class of the code-behind.
    /// </summary>
    internal static partial class CodeSemanticsHelperVB
    {
        /// <summary>
        /// The first class of the code-behind: the partial class the XAML's x:Class names. Null when the file
        /// declares no class.
        /// </summary>
        internal static ClassBlockSyntax FindUserFormClassDefinition(SyntaxTree tree)
        {
            return tree.GetRoot().DescendantNodes().OfType<ClassBlockSyntax>().FirstOrDefault();
        }
    }
}

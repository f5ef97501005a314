/*
 * Wraps the parser of the default TypeScript project so callers can parse user code, find its
 * class declaration, and map a character offset to a line and column for a file the parser already
 * holds.
 */
using System.Drawing;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Compiler;
using Veldevik.Common.TypeScript.Types;
using static Veldevik.Common.TypeScript.Types.SyntaxKind;

namespace Veldevik.FormDesigner.TypeScript
{
    internal static class CodeSemanticsHelperTypeScript
    {
        internal static Node ParseUserCode(string fileName, string code)
        {
            V8Parser p = TypeScriptProject.DefaultProject.Parser;
            // The document must be replaced before the tree is requested, so the tree and later
            // position lookups for this file name reflect the supplied code.
            p.ReplaceDocument(fileName, code);
            return p.GetSyntaxTree(fileName);
        }

        internal static Node FindUserFormClassDefinition(Node node)
        {
            return node.FindNode(SyntaxKind.ClassDeclaration, true);
        }

        internal static Point GetLineAndCharacterOfPosition(string fileName, int pos)
        {
            var p = TypeScriptProject.DefaultProject.Parser;
            return p.GetLineAndCharacterOfPosition(fileName, pos);
        }
    }
}

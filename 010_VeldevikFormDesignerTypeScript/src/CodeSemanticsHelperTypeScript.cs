/*
 * Routes user code through the shared default TypeScript project's parser: text is loaded under a
 * file name, its syntax tree is read back, and offsets in that file are mapped to line and
 * character.
 */
using Veldevik.Common.TypeScript.Types;
using Veldevik.Common.TypeScript.Compiler;
using Veldevik.Common.TypeScript;
using System.Drawing;

namespace Veldevik.FormDesigner.TypeScript
{
    static class CodeSemanticsHelperTypeScript
    {
        internal static Node ParseUserCode(string fileName, string code)
        {
            V8Parser parser = TypeScriptProject.DefaultProject.Parser;
            // Must come before GetSyntaxTree, which returns the tree for whatever text is
            // currently stored under fileName.
            parser.ReplaceDocument(fileName, code, ScriptKind.Unknown);
            return parser.GetSyntaxTree(fileName);
        }

        internal static Node FindUserFormClassDefinition(Node node)
        {
            return node.FindNode(SyntaxKind.ClassDeclaration, true);
        }

        internal static Point GetLineAndCharacterOfPosition(string fileName, int pos)
        {
            return TypeScriptProject.DefaultProject.Parser.GetLineAndCharacterOfPosition(fileName, pos);
        }
    }
}

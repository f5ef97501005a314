/*
 * Parses Python source into a syntax tree by loading the code into a fresh parser's string list
 * and reparsing it, and looks up a class node within a parsed tree.
 */
using Veldevik.Common.Python;
using Veldevik.Syntax;
using Veldevik.Syntax.Parsers.Python;

namespace Veldevik.FormDesigner.Python
{
    internal static class CodeSemanticsHelperPython
    {
        internal static ISyntaxParser ParseCode(string fileName, string code, ICodeEnvironment codeEnvironment)
        {
            var parser = new PythonNETParser()
            {
                FileName = fileName,
                Strings = new StringList(),
            };

            // Text and environment are set before ReparseText so that the parse sees this code.
            parser.Strings.Text = code;

            parser.CodeEnvironment = codeEnvironment;
            parser.ReparseText();

            return parser;
        }

        internal static ISyntaxNode FindUserFormClassDefinition(ISyntaxNode node)
        {
            return node.FindNode((int)PythonNodeType.Class);
        }
    }
}

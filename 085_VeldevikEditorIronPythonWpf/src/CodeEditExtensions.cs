/*
 * Adds extension methods that pass reference and declaration lookups from a script editor to the
 * IronPython parser serving as its lexer. When the editor is not a ScriptCodeEdit, or its lexer is
 * another kind of parser, FindReferences returns 0 without touching the list and FindDeclaration
 * returns null.
 */
using System.Drawing;

using Veldevik.Common;
using Veldevik.Editor.Common.Wpf;

namespace Veldevik.Editor.IronPython.Wpf
{
    public static class CodeEditExtensions
    {
        public static int FindReferences(this IScriptEdit edit, Point position, IRangeList references)
        {
            ScriptCodeEdit textEdit = edit as ScriptCodeEdit;
            var python = textEdit?.Lexer as Syntax.Parsers.Python.IronPythonParser;

            if (python != null)
            {
                python.FindReferences(position, references, true);
                return references.Count;
            }

            return 0;
        }

        public static SymbolLocation FindDeclaration(this IScriptEdit edit, Point position)
        {
            ScriptCodeEdit textEdit = edit as ScriptCodeEdit;
            var python = textEdit?.Lexer as Syntax.Parsers.Python.IronPythonParser;

            if (python != null)
            {
                return python.FindDeclaration(position);
            }

            return null;
        }
    }
}

using System.ComponentModel;

namespace Veldevik.Syntax.Lexer
{
    /// <summary>
    /// The base of the lexers that are read token by token (NextToken, SaveState/RestoreState)
    /// to build a syntax tree, rather than only colouring lines; <see cref="SyntaxParser"/> derives from it.
    /// </summary>
    [ToolboxItem(false)]
    public class Parser : Lexer
    {
        public Parser()
        {
        }

        public Parser(IContainer container)
            : base(container)
        {
        }
    }
}

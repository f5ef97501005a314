using System;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor.Common
{
    /// <summary>
    /// Creates the parser of a registered parser type (see <see cref="ScriptCodeEdit.CreateParserFunc"/>).
    /// </summary>
    public delegate ILexer CreateParserFunc(Type type);
}

using System;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// Represents function used to create <see cref="ILexer"/> from type.
    /// </summary>
    /// <param name="type">Type to create parser from.</param>
    public delegate ILexer? CreateParserFunc(Type type);
}

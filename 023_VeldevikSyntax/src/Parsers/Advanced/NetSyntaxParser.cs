using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Node types of the outline trees <see cref="CsParser"/> and <see cref="VbParser"/> build,
    /// numbered after <see cref="XmlNodeType"/> and <see cref="HtmlNodeType"/>, so a template's
    /// tree can hold both. Declarations keep their type in the "DataType" attribute.
    /// </summary>
    public enum NetNodeType
    {
        Unit = 100,
        Namespace,
        Using,
        Class,
        Struct,
        Interface,
        Enum,
        Delegate,
        Module,
        Method,
        Constructor,
        Property,
        Event,
        Field,
        Constant,
        Variable,
        Parameter,
        ParameterList,
        IdentificatorParameterList,
        XmlComment,
        IfStatement,
        ElseStatement,
        ElseIfStatement,
        WhileStatement,
        DoStatement,
        ForStatement,
        ForEachStatement,
        TryStatement,
        UsingStatement,
        SwitchStatement,
        SelectStatement,
        WithStatement,
        BlockStatement,
        Accessor,
        Region,
        MemberAccessExpression,
        PointerMemberAccessExpression,
    }

    /// <summary>
    /// The base of the C# and Visual Basic parsers: the lexer they share (identifiers, numbers,
    /// strings, comments, symbols), the template states (a parser embedded in
    /// <see cref="HtmlTemplateParser"/> lexes in states from 10 (Visual Basic) or 20 (C#); "#&gt;" and
    /// "%&gt;" end its code there), and member completion through its <see cref="IReflectionRepository"/>.
    /// </summary>
    [ToolboxItem(false)]
    public class NetSyntaxParser : SyntaxParser
    {
        /// <summary>Attribute of a declaration node: its type as written.</summary>
        public const string DataTypeAttribute = "DataType";

        /// <summary>Attribute of a variable node: the text of its initializer.</summary>
        public const string InitializerAttribute = "Initializer";

        /// <summary>Attribute of a type node: its base type as written.</summary>
        public const string BaseTypeAttribute = "BaseType";

        /// <summary>A symbol (or another character the code does not use).</summary>
        protected const int LexOther = (int)CsLexerToken.Symbol;

        /// <summary>The opener of a template comment ("&lt;#--").</summary>
        protected const int LexHtmlCntrlComment = (int)CsLexerToken.TemplateComment;

        /// <summary>The text of a template comment.</summary>
        protected const int LexHtmlCntrlCommentEnd = (int)CsLexerToken.Comment;

        /// <summary>The end of a template comment ("--#&gt;").</summary>
        protected const int LexEndOfLines = (int)CsLexerToken.TemplateCommentEnd;

        /// <summary>The end of a code block ("#&gt;" or "%&gt;").</summary>
        protected const int LexCodeBlockEnd = (int)CsLexerToken.CodeBlockEnd;

        protected LexerProc lexWhitespaceProc, lexSymbolProc, lexIdentifierProc, lexNumberProc, lexStringProc,
            lexCommentProc, lexDefineProc, lexStringEndProc, lexCommentEndProc, lexDefineIdentifierProc, lexDefineStringProc;

        private static readonly string[] Operators =
        {
            "<<=", ">>=", "??=", "==", "!=", "<=", ">=", "=>", "&&", "||", "++", "--", "+=", "-=", "*=", "/=", "%=", "&=",
            "|=", "^=", "??", "::", "->", "?.", "<<",
        };

        public NetSyntaxParser()
        {
        }

        /// <summary>Gets or sets the technology whose default assemblies completion reads.</summary>
        [DefaultValue(TechnologyEnvironment.System)]
        public TechnologyEnvironment TechnologyEnvironment { get; set; }

        /// <summary>The first state of the range the lexer is in (0 alone, 10 or 20 inside a template).</summary>
        protected int StateBase => State - State % 10;

        /// <summary>The state of a block comment that goes on to the next line.</summary>
        protected int LexStateCommentsEnd => StateBase + 3;

        /// <summary>The state of a template comment that goes on to the next line.</summary>
        protected int LexStateHtmlCommentsEnd => StateBase + 6;

        /// <summary>
        /// Registers every assembly loaded in the application domain for completion.
        /// </summary>
        public virtual void RegisterAllAssemblies()
        {
            if (!(CompletionRepository is IReflectionRepository repository))
                return;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic)
                    repository.RegisterAssembly(assembly);
            }
        }

        /// <summary>
        /// Lists the members of what stands before the '.' at the position (ListMembers, or
        /// CompleteWord after a '.'), read by the repository from the types of the registered assemblies.
        /// </summary>
        public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
        {
            CodeCompletionType type = GetCompletionType(e);
            if (type != CodeCompletionType.ListMembers && type != CodeCompletionType.CompleteWord)
            {
                base.CodeCompletion(text, textData, position, e);
                return;
            }

            if (!(CompletionRepository is ReflectionRepository repository))
                return;
            ReparseText();
            text = text ?? (position.Y < Strings.Count ? Strings[position.Y] : string.Empty);
            ISyntaxNode node = GetNodeAt(position) ?? SyntaxTree.Root;
            string name = string.Empty;
            Point start = position;
            Point end = position;
            object member = repository.GetSpecialMemberType(text, node, ref name, ref start, ref end, out CodeCompletionScope scope);
            if (member == null)
            {
                if (type == CodeCompletionType.CompleteWord)
                    base.CodeCompletion(text, textData, position, e);
                return;
            }

            IListMembers members = CreateListMembers();
            int selIndex = -1;
            repository.FillMembers(node, position, members, member, name, scope, ref selIndex);
            e.CompletionType = CodeCompletionType.ListMembers;
            e.Provider = members;
            e.SelIndex = selIndex;
            e.StartPosition = start;
            e.EndPosition = end;
            e.DisplayPosition = start;
            e.NeedShow = members.Count > 0;
        }

        /// <summary>
        /// Creates the list completion fills.
        /// </summary>
        protected virtual IListMembers CreateListMembers()
        {
            return new NetListMembers();
        }

        /// <summary>
        /// Creates the parameter tip completion fills.
        /// </summary>
        protected virtual IParameterInfo CreateParameterInfo()
        {
            return new NetParameterInfo();
        }

        /// <summary>
        /// Whether the word is a keyword of the language.
        /// </summary>
        protected virtual bool IsResword(string word)
        {
            return false;
        }

        /// <inheritdoc />
        protected override int GetLexerStyle(int token)
        {
            if (token >= 0 && token <= (int)CsLexerToken.Directive)
                return token;
            if (token >= LexHtmlCntrlComment && token <= LexCodeBlockEnd)
                return (int)SyntaxTextStyleID.Directive;
            return (int)SyntaxTextStyleID.Idents;
        }

        /// <inheritdoc />
        protected override bool IsValidToken(int tok)
        {
            return tok >= 0 && tok != (int)CsLexerToken.Whitespace && tok != (int)CsLexerToken.Comment &&
                tok != (int)CsLexerToken.XmlComment && tok != (int)CsLexerToken.Directive && tok != LexHtmlCntrlComment && tok != LexEndOfLines;
        }

        /// <summary>
        /// Registers the lexer procedures of the language's own states (from 0).
        /// </summary>
        protected override void InitLexer()
        {
            base.InitLexer();
            lexWhitespaceProc = LexWhitespace;
            lexSymbolProc = LexSymbol;
            lexIdentifierProc = LexIdentifier;
            lexNumberProc = LexNumber;
            lexStringProc = LexString;
            lexCommentProc = LexComment;
            lexDefineProc = LexDefine;
            lexStringEndProc = LexStringEnd;
            lexCommentEndProc = LexCommentEnd;
            lexDefineIdentifierProc = LexDefineIdentifier;
            lexDefineStringProc = LexDefineString;
        }

        /// <summary>
        /// Lexes whitespace; the default procedure, so it also takes what no other procedure does.
        /// </summary>
        protected virtual int LexWhitespace()
        {
            char ch = source[currentPos];
            if (char.IsWhiteSpace(ch))
            {
                LexSpace();
                return (int)CsLexerToken.Whitespace;
            }

            if (IsFirstIdentChar(ch))
                return LexIdentifier();
            return LexSymbol();
        }

        /// <summary>
        /// Lexes an identifier or keyword.
        /// </summary>
        protected virtual int LexIdentifier()
        {
            LexIdent();
            return IsResword(TokenString) ? (int)CsLexerToken.Resword : (int)CsLexerToken.Identificator;
        }

        /// <summary>
        /// Lexes a symbol; inside a template, "#&gt;" and "%&gt;" end the code block.
        /// </summary>
        protected virtual int LexSymbol()
        {
            char ch = source[currentPos];
            if (State >= HtmlParser.CodeState && (ch == '#' || ch == '%') && currentPos + 1 < source.Length && source[currentPos + 1] == '>')
            {
                currentPos += 2;
                State = (int)HtmlLexerState.Content;
                return LexCodeBlockEnd;
            }

            // A '#' that starts a line is a preprocessor line ("#region", "#if").
            if (ch == '#' && source.Substring(0, currentPos).Trim().Length == 0)
                return LexDefine();
            foreach (string op in Operators)
            {
                if (string.CompareOrdinal(source, currentPos, op, 0, op.Length) == 0)
                {
                    currentPos += op.Length;
                    return LexOther;
                }
            }

            currentPos++;
            return LexOther;
        }

        /// <summary>
        /// Lexes a number: digits, a fraction, an exponent, a hexadecimal prefix and suffix letters.
        /// </summary>
        protected virtual int LexNumber()
        {
            if (source[currentPos] == '.' && !(currentPos + 1 < source.Length && char.IsDigit(source[currentPos + 1])))
                return LexSymbol();
            LexChars(c => char.IsLetterOrDigit(c) || c == '_' || c == '.');
            return (int)CsLexerToken.Number;
        }

        /// <summary>
        /// Lexes a string or character literal from its quote.
        /// </summary>
        protected virtual int LexString()
        {
            char quote = source[currentPos];
            currentPos++;
            return LexStringEnd(quote, true);
        }

        /// <summary>
        /// Lexes the rest of a string from the start of a line.
        /// </summary>
        protected virtual int LexStringEnd()
        {
            return LexStringEnd('"', true);
        }

        /// <summary>
        /// Lexes up to the closing quote, stepping over escaped characters when
        /// <paramref name="escapes"/> is set, or to the end of the line.
        /// </summary>
        protected int LexStringEnd(char quote, bool escapes)
        {
            while (currentPos < source.Length)
            {
                char ch = source[currentPos++];
                if (escapes && ch == '\\')
                    currentPos++;
                else if (ch == quote)
                    break;
            }

            currentPos = Math.Min(currentPos, source.Length);
            return (int)CsLexerToken.String;
        }

        /// <summary>
        /// Lexes a comment; the base takes "//" and "/* */" comments.
        /// </summary>
        protected virtual int LexComment()
        {
            if (currentPos + 1 < source.Length && source[currentPos + 1] == '/')
            {
                bool xml = currentPos + 2 < source.Length && source[currentPos + 2] == '/';
                currentPos = source.Length;
                return xml ? (int)CsLexerToken.XmlComment : (int)CsLexerToken.Comment;
            }

            if (currentPos + 1 < source.Length && source[currentPos + 1] == '*')
            {
                currentPos += 2;
                State = LexStateCommentsEnd;
                return LexCommentEnd();
            }

            return LexSymbol();
        }

        /// <summary>
        /// Lexes a block comment up to "*/", which returns the lexer to the state the comment began in.
        /// </summary>
        protected virtual int LexCommentEnd()
        {
            int end = source.IndexOf("*/", currentPos, StringComparison.Ordinal);
            if (end < 0)
            {
                currentPos = source.Length;
            }
            else
            {
                currentPos = end + 2;
                State = StateBase;
            }

            return (int)CsLexerToken.Comment;
        }

        /// <summary>
        /// Lexes a preprocessor line ("#region", "#if" ...).
        /// </summary>
        protected virtual int LexDefine()
        {
            if (State >= HtmlParser.CodeState && currentPos + 1 < source.Length && source[currentPos + 1] == '>')
                return LexSymbol();
            currentPos = source.Length;
            return (int)CsLexerToken.Directive;
        }

        /// <summary>
        /// Lexes an identifier of a preprocessor line.
        /// </summary>
        protected virtual int LexDefineIdentifier()
        {
            LexChars(c => IsIdentChar(c) || c == '\\');
            return (int)CsLexerToken.Directive;
        }

        /// <summary>
        /// Lexes a string of a preprocessor line.
        /// </summary>
        protected virtual int LexDefineString()
        {
            char quote = source[currentPos];
            currentPos++;
            LexStringEnd(quote, false);
            return (int)CsLexerToken.Directive;
        }
    }
}

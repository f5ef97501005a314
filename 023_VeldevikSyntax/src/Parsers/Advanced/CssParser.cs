using Veldevik.Common;
using Veldevik.Syntax.Lexer;
using System;
using System.Drawing;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Represents CSS parser class.
    /// </summary>
    public class CssParser
        : SyntaxParser
    {
        /// <summary>
        /// This is the previous <see cref="Parser.CurrentPosition"/> property
        /// before <see cref="MoveNext"/> has been invoked.
        /// </summary>
        protected Point prevPosition;

        /// <summary>
        /// The handler for the lexerproc <see cref="LexSymbol"/> procedure.
        /// </summary>
        protected LexerProc? lexSymbolProc;

        /// <summary>
        /// The handler for the lexerproc <see cref="LexWhitespace"/> procedure.
        /// </summary>
        protected LexerProc? lexWhitespaceProc;

        /// <summary>
        /// The handler for the lexerproc <see cref="LexIdentifier"/> procedure.
        /// </summary>
        protected LexerProc? lexIdentifierProc;

        /// <summary>
        /// The handler for the lexerproc <see cref="LexString()"/> procedure.
        /// </summary>
        protected LexerProc? lexStringProc;

        /// <summary>
        /// The handler for the lexerproc <see cref="LexStringEnd()"/> procedure.
        /// </summary>
        protected LexerProc? lexStringEndProc;

        /// <summary>
        /// The handler for the lexerproc <see cref="LexComment"/> procedure.
        /// </summary>
        protected LexerProc? lexCommentProc;

        /// <summary>
        /// The handler for the lexerproc <see cref="LexCommentEnd"/> procedure.
        /// </summary>
        protected LexerProc? lexCommentEndProc;

        /// <summary>
        /// The handler for the lexerproc <see cref="LexProperty"/> procedure.
        /// </summary>
        protected LexerProc? lexPropertyProc;

        /// <summary>
        /// The handler for the lexerproc <see cref="LexPropertyValue"/> procedure.
        /// </summary>
        protected LexerProc? lexPropertyValueProc;

        /// <summary>
        /// The state of the lexer corresponding to normal parsing.
        /// </summary>
        protected int stateNormal;

        /// <summary>
        /// The state of the lexer corresponding another token recognition mode.
        /// </summary>
        protected int stateProperty = 1;

        /// <summary>
        /// The state of the lexer corresponding another token recognition mode.
        /// </summary>
        protected int statePropertyValue = 2;

        /// <summary>
        /// The state of the lexer corresponding another token recognition mode.
        /// </summary>
        protected int stateComment = 3;

        /// <summary>
        /// The state of the lexer corresponding another token recognition mode.
        /// </summary>
        protected int stateString = 4;

        /// <summary>
        /// The style corresponding to the property style.
        /// </summary>
        private const int PropertyNameStyle = 12;

        /// <summary>
        /// The style corresponding to the property value style.
        /// </summary>
        private const int PropertyValueStyle = 13;

        /// <summary>
        /// The style corresponding to the identifier style.
        /// </summary>
        private const int IdentifierStyle = 14;

        /// <summary>
        /// Previous state information. Used in LexComment and LexCommentEnd to save state.
        /// </summary>
        private int prevState;

        /// <summary>
        /// Used in lexerproc to remember brace nesting level.
        /// </summary>
        private int nestingLevel;

        /// <summary>
        /// The subclass of this class is used to save
        /// the parser state in syntax nodes and error node.
        /// </summary>
        protected class CssParserState : ParserState
        {
            /// <summary>
            /// See <see cref="CssParser.nestingLevel"/> field.
            /// </summary>
            public int NestingLevel { get; set; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CssParser"/> class.
        /// </summary>
        public CssParser()
        {
        }

        /// <inheritdoc/>
        public override void ReparseText()
        {
            // Reset must come before the first MoveNext so lexing starts from the beginning and
            // any old tree is cleared before ParseUnit fills it.
            Reset();
            this.MoveNext();
            this.ParseUnit();
            base.ReparseText();
        }

        /// <summary>
        /// Parses the unit.
        /// </summary>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ParseUnit()
        {
            bool result = true;
            var root = this.SyntaxTree.Root;
            root.NodeType = 253;
            root.Position = Point.Empty;
            result = this.ParseUnitBody();
            this.SyntaxTree.Root.Range.EndPoint = this.CurrentPosition;

            // Open nodes are closed even if the body parsed cleanly; leftover nodes make the whole
            // parse fail.
            if (!this.ClearStack())
                result = false;

            return result;
        }

        /// <summary>
        /// Clears the stack.
        /// </summary>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ClearStack()
        {
            bool result = true;
            var node = this.SyntaxTree.Current;
            // Every node still open at end of text gets an "end of file found" error at its start
            // and is closed at the last consumed token.
            while (node != this.SyntaxTree.Root)
            {
                this.SyntaxError(node.Position, new Point(node.Position.X + 1, node.Position.Y),
                    node.Name, StringConsts.ErrEndOfFileFound);
                node.Range.EndPoint = prevPosition;
                this.SyntaxTree.Pop();
                node = this.SyntaxTree.Current;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Adds a syntax error at the current position to the syntax tree (if <see cref="Parser.Stack"/>
        /// count is zero). The error, that will be added, looks like
        /// "{<c>token</c>} expected" (example: "Statement expected").
        /// </summary>
        /// <param name="token">The token value.</param>
        protected virtual void SyntaxError(int token)
        {
            // Errors are only recorded when no lookahead state is saved, so speculative parsing in
            // IsNestedDeclaration leaves no errors behind.
            if (this.Stack.Count == 0)
            {
                ISyntaxError error = new SyntaxError(TokenPosition, TokenString,
                    ((CssLexerToken)token).ToString() + " " + StringConsts.ErrExpected);
                // When the expected token is missing at the end of a line, the error is moved to
                // the previous token's line so it marks where the token should have been, not the
                // start of the next line.
                if (prevPosition.Y != TokenPosition.Y)
                {
                    error.Position = prevPosition;
                    error.Range.EndPoint = new Point(prevPosition.X + 1, prevPosition.Y);
                }

                SyntaxTree.Current.AddError(error);
            }
        }

        /// <summary>
        /// Adds the syntax error to the syntax tree (if <see cref="Parser.Stack"/>
        /// count is zero).
        /// </summary>
        /// <param name="position">The error position.</param>
        /// <param name="endPos">The error end position.</param>
        /// <param name="name">The error name.</param>
        /// <param name="error">The error.</param>
        protected virtual void SyntaxError(Point position, Point endPos,
            string name, string error)
        {
            if (this.Stack.Count == 0)
            {
                ISyntaxError err = new SyntaxError(position, name, error);
                err.Range.EndPoint = endPos;
                SyntaxTree.Current.AddError(err);
            }
        }

        /// <summary>
        /// Parses unit body.
        /// </summary>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ParseUnitBody()
        {
            SyntaxTree.Current.AddAttribute(new SyntaxAttribute(this.TokenPosition,
                SyntaxConsts.BlockScope));

            return this.ParseDefaultBlock();
        }

        /// <summary>
        /// Parses the default block.
        /// </summary>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ParseDefaultBlock()
        {
            bool result = true;
            while (!Eof)
            {
                // Anything other than an identifier or '@' at top level is skipped one token at a
                // time.
                switch ((CssLexerToken)Token)
                {
                    case CssLexerToken.Identifier_Literal:
                        {
                            if (!this.ParseObjectDeclaration())
                            {
                                result = false;
                            }

                            continue;
                        }

                    case CssLexerToken.AtSymbol:
                        {
                            // The '@' is consumed first, and the at-rule body is optional, so
                            // "@import x;" parses without braces.
                            MoveNext();
                            if (!ParseObjectDeclaration(false))
                            {
                                result = false;
                            }

                            continue;
                        }
                }

                this.MoveNext();
            }

            return result;
        }

        /// <summary>
        /// Parses the selector
        /// </summary>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ParseSelector()
        {
            bool result = true;
            var node = new SyntaxNode(TokenPosition, string.Empty, 255);
            // A leading '&' and any following commas, '>' or colons are skipped so nested
            // selectors name only their identifier.
            if (Token == (int)CssLexerToken.Ampersand)
            {
                MoveNext();

                while (!Eof)
                {
                    if (!TokenEquals(CssLexerToken.Comma, CssLexerToken.Op_ptr, CssLexerToken.Colon))
                        break;
                    MoveNext();
                }
            }

            if (ParseObjectIdentifier(out string nodeName))
            {
                node.Name = nodeName;
                this.AddNode(node);

                if (Token == (int)CssLexerToken.Op_ptr)
                {
                    MoveNext();
                }

                // An identifier right after a selector, or after its '>', is a descendant part and
                // is parsed as a child of this selector.
                if (Token == (int)CssLexerToken.Identifier_Literal)
                {
                    SyntaxTree.Push(node);
                    try
                    {
                        // Stops at '{' so the body is left for ParseObjectBody.
                        while (!Eof && Token != (int)CssLexerToken.Open_brace)
                        {
                            if (!ParseSelector())
                            {
                                result = false;
                            }

                            if (Token != (int)CssLexerToken.Comma)
                                break;
                            MoveNext();
                        }
                    }
                    finally
                    {
                        SyntaxTree.Pop();
                    }
                }
            }
            else
            {
                result = false;
            }

            node.Range.EndPoint = prevPosition;

            return result;
        }

        /// <summary>
        /// Parses the selector list
        /// </summary>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ParseSelectorList()
        {
            bool result = true;
            var node = new SyntaxNode(TokenPosition, string.Empty, 256);
            this.AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                while (!Eof && Token != (int)CssLexerToken.Open_brace)
                {
                    if (!ParseSelector())
                    {
                        result = false;
                    }

                    if (Token != (int)CssLexerToken.Comma)
                        break;
                    MoveNext();
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }

            node.Range.EndPoint = prevPosition;

            return result;
        }

        /// <summary>
        /// Parses the object declaration.
        /// </summary>
        /// <param name="bodyRequired">Whether the declaration body is required.</param>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ParseObjectDeclaration(bool bodyRequired = true)
        {
            bool result = true;
            var objectNode = new SyntaxNode(TokenPosition, string.Empty, 254);
            this.AddNode(objectNode);
            SyntaxTree.Push(objectNode);
            try
            {
                if (!ParseSelectorList())
                {
                    result = false;
                }

                // When no body is required, its absence does not fail the declaration; a missing
                // selector still does.
                if (!ParseObjectBody(bodyRequired))
                {
                    if (bodyRequired)
                    {
                        result = false;
                    }
                    else
                    {
                        // This also clears a failure from the selector list, so an at-rule without
                        // braces is reported as a success whatever came before.
                        result = true;
                    }
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }

            objectNode.Range.EndPoint = prevPosition;

            return result;
        }

        /// <summary>
        /// Parses the object body.
        /// </summary>
        /// <param name="bodyRequired">Whether the body is required.</param>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ParseObjectBody(bool bodyRequired = true)
        {
            bool result = true;
            var ptStart = TokenPosition;
            bool ret;
            if (bodyRequired)
            {
                ret = Expected(CssLexerToken.Open_brace);
            }
            else
            {
                ret = Optional(CssLexerToken.Open_brace);
            }

            if (ret)
            {
                AddAttribute(new SyntaxAttribute(ptStart, SyntaxConsts.BlockScope));
                AddAttribute(new SyntaxAttribute(ptStart,
                    SyntaxConsts.DefinitionScope));

                // An empty "{}" skips the property list and goes straight to the closing brace.
                if ((Token != (int)CssLexerToken.Close_brace)
                    && !ParsePropertyList())
                {
                    result = false;
                }

                if (Expected(CssLexerToken.Close_brace))
                {
                    AddAttribute(new SyntaxAttribute(prevPosition, SyntaxConsts.DefinitionScopeEnd));
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Parses the property list.
        /// </summary>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ParsePropertyList()
        {
            bool result = true;
            while (!Eof && Token != (int)CssLexerToken.Close_brace)
            {
                if (!ParseProperty())
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the object identifier.
        /// </summary>
        /// <param name="identifier">The parsed object identifier.</param>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ParseObjectIdentifier(out string identifier)
        {
            bool result = ParseQualifiedIdentifier(out identifier);
            // A colon after a selector adds a pseudo part to its name, so "a:hover" is named "a:
            // hover".
            if (Token == (int)CssLexerToken.Colon)
            {
                MoveNext();
                if (ParseQualifiedIdentifier(out var pValue))
                {
                    identifier += ": " + pValue;
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the fully-qualified identifier
        /// </summary>
        /// <param name="identifier">The parsed qualified identifier.</param>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ParseQualifiedIdentifier(out string identifier)
        {
            bool result = ParseIdentifier(out identifier);
            if (result)
            {
                // Dots are kept in the name, so "a.b" reads back as "a.b"; a dot not followed by
                // an identifier fails the whole name.
                while (Token == (int)CssLexerToken.Dot)
                {
                    identifier += TokenString;
                    MoveNext();
                    if (ParseIdentifier(out var subIdent))
                    {
                        identifier += subIdent;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether token is nested declaration.
        /// </summary>
        /// <returns><c>true</c> if token is selector; otherwise, <c>false</c>.</returns>
        protected virtual bool IsNestedDeclaration()
        {
            // Parses the selector list ahead and then rolls back; a property line counts as a
            // nested rule only when a '{' follows the selectors. Saved state includes nestingLevel
            // through SaveState.
            bool result = false;
            SaveState();
            try
            {
                if (ParseSelectorList())
                {
                    result = Token == (int)CssLexerToken.Open_brace;
                }
            }
            finally
            {
                // Restoring always happens, even when parsing throws, so the lookahead never
                // consumes tokens or leaves nodes.
                RestoreState(true);
            }

            return result;
        }

        /// <summary>
        /// Parses the property.
        /// </summary>
        /// <returns>If function succeeds, the return value is <c>true</c>. Otherwise,
        /// if it fails, the return value is <c>false</c>.</returns>
        protected virtual bool ParseProperty()
        {
            if (Token == (int)CssLexerToken.AtSymbol)
            {
                MoveNext();
                return ParseObjectDeclaration(false);
            }

            // Nested-rule detection is tried before a plain property, because both start with an
            // identifier.
            if (IsNestedDeclaration())
            {
                return ParseObjectDeclaration();
            }

            bool result = true;
            Point pos = TokenPosition;
            if (ParseIdentifier(out string propName))
            {
                var propNode = new SyntaxNode(pos, propName, 257,
                    SyntaxNodeOptions.AllowComma | SyntaxNodeOptions.AllowSemicolon | SyntaxNodeOptions.AllowColon);
                AddNode(propNode);
                SyntaxTree.Push(propNode);
                try
                {
                    if (Token == (int)CssLexerToken.Colon)
                    {
                        MoveNext();
                        var propValueNode = new SyntaxNode(TokenPosition, string.Empty, 258);
                        string pValue = string.Empty;
                        int row = this.lineIndex;
                        // A value ends at ';', before the '}' that closes the block, or at the first
                        // token on a later line, so a missing semicolon only loses the rest of that
                        // line instead of swallowing the next property.
                        while (!Eof)
                        {
                            if (this.lineIndex > row || Token == (int)CssLexerToken.Close_brace)
                            {
                                break;
                            }

                            if (Token == (int)CssLexerToken.Semicolon)
                            {
                                MoveNext();
                                break;
                            }

                            // Token texts are joined without the skipped whitespace, so "1px
                            // solid" is named "1pxsolid" in the outline.
                            pValue += TokenString;
                            MoveNext();
                        }

                        propValueNode.Name = pValue;
                        AddNode(propValueNode);
                        propValueNode.Range.EndPoint = prevPosition;
                    }
                }
                finally
                {
                    SyntaxTree.Pop();
                }

                propNode.Range.EndPoint = prevPosition;
            }
            else
            {
                // Skips the unexpected token so ParsePropertyList always advances and cannot loop
                // on the same token.
                MoveNext();
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Parses the identifier.
        /// </summary>
        /// <param name="identifier">The parsed identifier.</param>
        /// <returns>Returns <c>true</c> if identifier is parsed, otherwise returns
        /// <c>false</c>.</returns>
        protected virtual bool ParseIdentifier(out string identifier)
        {
            // The name is taken before the check advances, so it is the current token's text even
            // when the check fails.
            identifier = TokenString;
            return IdentifierExpected();
        }

        /// <summary>
        /// Parses the optional identifier.
        /// </summary>
        /// <param name="identifier">The parsed identifier.</param>
        /// <returns>Returns <c>true</c> if identifier is parsed,
        /// otherwise returns <c>false</c>.</returns>
        protected virtual bool TryParseIdentifier(out string identifier)
        {
            identifier = TokenString;
            return IdentifierOptional();
        }

        /// <summary>
        /// Determines whether the token is identifier token.
        /// </summary>
        /// <param name="token">The token to check.</param>
        /// <returns><c>true</c> if token is identifier token; otherwise, <c>false</c>.</returns>
        protected virtual bool IsIdentifierToken(int token)
        {
            return token == (int)CssLexerToken.Identifier_Literal
                || token == (int)CssLexerToken.PropertyName
                || token == (int)CssLexerToken.PropertyValue;
        }

        /// <summary>
        /// Determines whether the current token is identifier token. Adds an error at
        /// the current position if not.
        /// </summary>
        /// <returns><c>true</c> if the current token is a "identifier" token; otherwise,
        /// <c>false</c>.</returns>
        protected bool IdentifierExpected()
        {
            return this.Expected(CssLexerToken.Identifier_Literal, CssLexerToken.PropertyName, CssLexerToken.PropertyValue);
        }

        /// <summary>
        /// Determines whether the current token is identifier token.
        /// </summary>
        /// <returns><c>true</c> if the current token is a "identifier" token; otherwise,
        /// <c>false</c>.</returns>
        protected bool IdentifierOptional()
        {
            return this.Optional(CssLexerToken.Identifier_Literal, CssLexerToken.PropertyName, CssLexerToken.PropertyValue);
        }

        /// <summary>
        /// Determines whether the current token is token with <paramref name="token1"/>
        /// or <paramref name="token2"/> or <paramref name="token3"/>. Adds an error at
        /// the current position if not.
        /// </summary>
        /// <param name="token1">The token to check.</param>
        /// <param name="token2">The token to check.</param>
        /// <param name="token3">The token to check.</param>
        /// <returns><c>true</c> if the current token is a token with <paramref name="token1"/>
        /// or <paramref name="token2"/> or <paramref name="token3"/>;
        /// otherwise, <c>false</c>.</returns>
        protected bool Expected(CssLexerToken token1, CssLexerToken token2, CssLexerToken token3)
        {
            // On failure the error always names token1, whichever of the three was wanted.
            bool result = Token == (int)token1 || Token == (int)token2 || Token == (int)token3;

            if (!result)
                this.SyntaxError((int)token1);

            if (result)
                this.MoveNext();

            return result;
        }

        /// <summary>
        /// Determines whether the current token is token in <paramref name="tokens"/>.
        /// </summary>
        /// <param name="tokens">The tokens to check.</param>
        /// <returns><c>true</c> if the current token is a token in <paramref name="tokens"/>;
        /// otherwise, <c>false</c>.</returns>
        protected bool TokenEquals(params CssLexerToken[] tokens)
        {
            foreach (var token in tokens)
            {
                if (Token == (int)token)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the current token is token with <paramref name="token1"/>
        /// or <paramref name="token2"/> or <paramref name="token3"/>.
        /// The <see cref="Parser.MoveNext"/> method is invoked when token matched.
        /// </summary>
        /// <param name="token1">The token to check.</param>
        /// <param name="token2">The token to check.</param>
        /// <param name="token3">The token to check.</param>
        /// <returns><c>true</c> if the current token is a token with <paramref name="token1"/>
        /// or <paramref name="token2"/> or <paramref name="token3"/>;
        /// otherwise, <c>false</c>.</returns>
        protected bool Optional(CssLexerToken token1, CssLexerToken token2, CssLexerToken token3)
        {
            bool result = Token == (int)token1 || Token == (int)token2 || Token == (int)token3;
            if (result)
                this.MoveNext();

            return result;
        }

        /// <summary>
        /// Adds the attribute to the the <paramref name="attr"/> parameter to the <b>current</b> syntax node.
        /// </summary>
        /// <param name="attr">The attribute to add.</param>
        protected virtual void AddAttribute(ISyntaxAttribute attr)
        {
            SyntaxTree.Current.AddAttribute(attr);
        }

        /// <summary>
        /// Determines whether the current token is token with <paramref name="token"/>.
        /// The <see cref="Parser.MoveNext"/> method is invoked when token matched.
        /// </summary>
        /// <param name="token">The token to check.</param>
        /// <returns><c>true</c> if the current token is a token with <paramref name="token"/>;
        /// otherwise, <c>false</c>.</returns>
        protected bool Optional(CssLexerToken token)
        {
            bool result = Token == (int)token;
            if (result)
                MoveNext();

            return result;
        }

        /// <summary>
        /// Determines whether the current token is token with <paramref name="token"/>. Adds an error at
        /// the current position if not.
        /// </summary>
        /// <param name="token">The token to check.</param>
        /// <returns><c>true</c> if the current token is a token with <paramref name="token"/>;
        /// otherwise, <c>false</c>.</returns>
        protected bool Expected(CssLexerToken token)
        {
            bool result = Token == (int)token;

            if (!result)
                this.SyntaxError((int)token);

            if (result)
                MoveNext();

            return result;
        }

        /// <summary>
        /// Adds the node as the child node. Current node is determined by
        /// <see cref="ParserSyntaxTree.Current"/> method.
        /// </summary>
        /// <param name="node">The node to add.</param>
        protected virtual void AddNode(ISyntaxNode node)
        {
            SyntaxTree.Current.AddChild(node);
        }

        /// <summary>
        /// Gets the next token, ignoring the comments and white spaces if necessary.
        /// </summary>
        /// <returns>Next valid token.</returns>
        protected virtual int MoveNext()
        {
            // Saved before advancing so callers can end a node's range at the last consumed token
            // rather than at the next one.
            prevPosition = CurrentPosition;

            int token = NextToken();
            while (!Eof && !IsValidToken(token))
            {
                // Comments met between tokens become outline nodes; ParseComment advances past
                // them itself, so its final token is taken from Token rather than read again.
                if (IsComment(Token))
                {
                    ParseComment();
                    token = this.Token;
                }
                else
                {
                    token = this.NextToken();
                }
            }

            return token;
        }

        /// <inheritdoc/>
        protected override void InitStyles()
        {
            AddStyle(StringConsts.IdentsInternalName, SyntaxConsts.DefaultIndentsForeColor);
            AddStyle(StringConsts.NumbersInternalName, SyntaxConsts.DefaultNumbersForeColor);
            AddStyle(StringConsts.ReswordsInternalName, SyntaxConsts.DefaultReswordForeColor);
            AddStyle(StringConsts.CommentsInternalName, Color.Gray, LexFontStyle.None, true);
            AddStyle(StringConsts.XMLCommentsInternalName, SyntaxConsts.DefaultXmlCommentsForeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.SymbolsInternalName, SyntaxConsts.DefaultSymbolForeColor);
            AddStyle(StringConsts.WhiteSpaceInternalName, Color.Empty);
            AddStyle(StringConsts.StringsInternalName, Color.Green, LexFontStyle.None, true);
            AddStyle(StringConsts.DirectivesInternalName, SyntaxConsts.DefaultDirectivesForeColor);
            AddStyle(StringConsts.HTMLParamsInternalName, SyntaxConsts.DefaultHtmlParamsForeColor);
            AddStyle(StringConsts.SyntaxErrorsInternalName, SyntaxConsts.DefaultSyntaxErrorsForeColor);
            AddStyle(StringConsts.CodeSnippetsInternalName, Color.Black, SyntaxConsts.DefaultCodeSnippetBackColor, LexFontStyle.None, false);
            AddStyle("Property Name", Color.Red);
            AddStyle("Property Value", Color.Blue);
            AddStyle("Css Identifier", Color.Maroon);
        }

        /// <summary>
        /// Parses the comment and the white spaces following it.
        /// </summary>
        /// <returns>Returns <c>true</c> if comment is parsed, otherwise returns
        /// <c>false</c>.</returns>
        protected virtual bool ParseComment()
        {
            ISyntaxNode commentNode = new SyntaxNode(TokenPosition,
                SyntaxParserConsts.OutlineCommentText, 259,
                SyntaxTree.Current == SyntaxTree.Root
                    ? SyntaxNodeOptions.DoubleClickable : SyntaxNodeOptions.None);
            commentNode.AddAttribute(new SyntaxAttribute(commentNode.Position,
                SyntaxConsts.OutlineText, commentNode.Name));
            SyntaxTree.Current.AddChild(commentNode);
            Point prevPos = CurrentPosition;
            // Runs of comments and whitespace are folded into one comment node, ending at the
            // start of the last comment, not after trailing whitespace.
            while (Token == (int)CssLexerToken.Comment || Token == (int)CssLexerToken.Whitespace_Literal)
            {
                if (Token != (int)CssLexerToken.Whitespace_Literal)
                    prevPos = CurrentPosition;
                NextToken();
            }

            commentNode.Range.EndPoint = prevPos;

            return true;
        }

        /// <inheritdoc/>
        protected override bool IsValidToken(int tok)
        {
            return tok != (int)CssLexerToken.Whitespace_Literal
                && !IsComment(tok);
        }

        /// <summary>
        /// Determines whether the specified token is comment.
        /// </summary>
        /// <param name="tok">The token to check.</param>
        /// <returns><c>true</c> if the specified token is comment; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsComment(int tok)
        {
            return tok == (int)CssLexerToken.Comment;
        }

        /// <summary>
        /// Lexes the symbol at the current position.
        /// </summary>
        /// <returns>The symbol token.</returns>
        protected virtual int LexSymbol()
        {
            // Any character routed here but not matched below comes back as Whitespace_Literal,
            // which MoveNext skips as invalid, so stray symbols never reach the parser.
            CssLexerToken result = CssLexerToken.Whitespace_Literal;
            char ch1 = source[currentPos];
            currentPos++;
            switch (ch1)
            {
                case '{':
                    result = CssLexerToken.Open_brace;
                    nestingLevel++;
                    // Only a brace met in normal state switches to property state; a nested brace
                    // keeps the current state and only raises nestingLevel.
                    if (this.State == stateNormal)
                        this.State = stateProperty;
                    break;
                case '}':
                    result = CssLexerToken.Close_brace;
                    nestingLevel--;
                    // Uses "<= 0" rather than "== 0" so that an extra '}' still drops back to
                    // normal state instead of leaving the lexer stuck in property mode; the level
                    // may then go negative.
                    if (nestingLevel <= 0) // nestingLevel == 0 to allow command with wrong nesting.
                    {
                        if (this.State == stateProperty
                            || this.State == statePropertyValue)
                        {
                            this.State = stateNormal;                            
                        }
                    }

                    break;
                case '&':
                    result = CssLexerToken.Ampersand;
                    break;
                case '@':
                    result = CssLexerToken.AtSymbol;
                    break;
                case '.':
                    result = CssLexerToken.Dot;
                    break;
                case ',':
                    result = CssLexerToken.Comma;
                    break;
                case '>':
                    result = CssLexerToken.Op_ptr;
                    break;
                case ':':
                    result = CssLexerToken.Colon;
                    // ':' starts a value only in property state; in normal state it stays part of
                    // a selector such as "a:hover".
                    if (this.State == stateProperty)
                    {
                        this.State = statePropertyValue;
                    }

                    break;
                case ';':
                    result = CssLexerToken.Semicolon;
                    // ';' ends a value and returns to property state so the next name is lexed as
                    // a property.
                    if (this.State == statePropertyValue)
                    {
                        this.State = stateProperty;
                    }

                    break;
            }

            return (int)result;
        }

        /// <summary>
        /// Lexes a comment start, or a symbol if no comment starts here.
        /// </summary>
        /// <returns>The comment or symbol token.</returns>
        protected virtual int LexComment()
        {
            currentPos++;
            int len = source.Length;
            if (currentPos < len && source[currentPos] == '*')
            {
                currentPos++;
                return LexCommentEnd();
            }
            else
            {
                // No '*' follows, so the '/' is stepped back over and lexed as an ordinary symbol.
                currentPos--;
                return LexSymbol();
            }
        }

        /// <summary>
        /// Lexes the rest of a comment.
        /// </summary>
        /// <returns>The comment token.</returns>
        protected virtual int LexCommentEnd()
        {
            int len = source.Length;
            // A comment that starts while the lexer is already inside a comment keeps the state
            // saved when the first one opened; otherwise the comment state itself would be saved
            // and restored, and the lexer could never leave it; a comment continued from an earlier
            // line (State is the comment state) keeps it too. prevState is reset to stateNormal on
            // close so the next comment captures afresh.
            prevState = prevState == stateNormal && State != stateComment ? State : prevState;
            while (currentPos < len)
            {
                if (source[currentPos] == '*')
                {
                    currentPos++;
                    if (currentPos < len && source[currentPos] == '/')
                    {
                        State = prevState;
                        prevState = stateNormal;
                        currentPos++;
                        return (int)CssLexerToken.Comment;
                    }
                }
                else
                {
                    currentPos++;
                }
            }

            State = stateComment;
            return (int)CssLexerToken.Comment;
        }

        /// <summary>
        /// Lexes the rest of a string.
        /// </summary>
        /// <returns>The string token.</returns>
        protected virtual int LexStringEnd()
        {
            return LexStringEnd(stateNormal);
        }

        /// <summary>
        /// Lexes the rest of a string and sets <paramref name="state"/> when the string ends.
        /// </summary>
        /// <param name="state">The state to set when the string ends.</param>
        /// <returns>The string token.</returns>
        protected virtual int LexStringEnd(int state)
        {
            int len = source.Length;
            while (currentPos < len)
            {
                if (source[currentPos] == '"')
                {
                    currentPos++;
                    // A doubled quote inside the string counts as an escaped quote and does not
                    // end the string; "a""b" is one literal.
                    if (currentPos < len && source[currentPos] == '"')
                    {
                        currentPos++;
                    }
                    else
                    {
                        State = state;
                        return (int)CssLexerToken.String_Literal;
                    }
                }
                else
                {
                    currentPos++;
                }
            }

            // An unterminated string keeps stateString so the next line continues it.
            State = stateString;
            return (int)CssLexerToken.String_Literal;
        }

        /// <summary>
        /// Lexes a string starting at the current position.
        /// </summary>
        /// <returns>The string or char token.</returns>
        protected virtual int LexString()
        {
            char ch1 = source[currentPos];
            currentPos++;
            return LexString(ch1);
        }

        /// <summary>
        /// Lexes a string delimited by <paramref name="startChar"/>.
        /// </summary>
        /// <param name="startChar">The delimiter character.</param>
        /// <returns>The string or char token.</returns>
        protected virtual int LexString(char startChar)
        {
            int len = source.Length;
            bool escape = false;
            while (currentPos < len)
            {
                char ch1 = source[currentPos];
                if (ch1 == startChar && !escape)
                {
                    currentPos++;
                    break;
                }

                // A backslash toggles escaping, so "\\" escapes itself and a following quote still
                // ends the string, while "\"" does not.
                if (ch1 == '\\')
                {
                    escape = !escape;
                }
                else
                {
                    escape = false;
                }

                currentPos++;
            }

            // Single-quoted text is reported as Char_Literal; both kinds get the strings style.
            if (startChar == '\'')
            {
                return (int)CssLexerToken.Char_Literal;
            }

            return (int)CssLexerToken.String_Literal;
        }

        /// <summary>
        /// Lexes white space.
        /// </summary>
        /// <returns>The white space token.</returns>
        protected virtual int LexWhitespace()
        {
            LexSpace();
            return (int)CssLexerToken.Whitespace_Literal;
        }

        /// <inheritdoc/>
        protected override bool IsFirstIdentChar(char ch)
        {
            // Digits, '.' and '-' count as first characters, so class names, numbers and
            // hyphenated names lex as one identifier. The two Unicode ranges overlap and cover
            // Latin letters with marks.
            return
            ((ch >= 'a' && ch <= 'z')
                || (ch >= 'A' && ch <= 'Z')
                || (ch >= '0' && ch <= '9')
                || ch == '_'
                || ch == '.'
                || ch == '-'
                || (ch >= '\u00C0' && ch <= '\u024E')
                || (ch >= '\u00DF' && ch <= '\u02AF'));
        }

        /// <summary>
        /// Lexes an identifier.
        /// </summary>
        /// <returns>The identifier token.</returns>
        protected virtual int LexIdentifier()
        {
            LexIdent();
            return (int)CssLexerToken.Identifier_Literal;
        }

        /// <inheritdoc/>
        protected override void InitLanguage()
        {
            Scheme.FileType = "css";
        }

        /// <inheritdoc/>
        protected override void InitLexer()
        {
            base.InitLexer();
            lexWhitespaceProc = new LexerProc(LexWhitespace);
            lexSymbolProc = new LexerProc(LexSymbol);
            lexIdentifierProc = new LexerProc(LexIdentifier);
            lexStringProc = new LexerProc(LexString);
            lexStringEndProc = new LexerProc(LexStringEnd);
            lexCommentProc = new LexerProc(LexComment);
            lexCommentEndProc = new LexerProc(LexCommentEnd);
            lexPropertyProc = new LexerProc(LexProperty);
            lexPropertyValueProc = new LexerProc(LexPropertyValue);

            // Normal state.
            RegisterLexerProc(stateNormal, lexWhitespaceProc);
            // The broad symbol range is registered first so the narrower ranges after it take over
            // their characters.
            RegisterLexerProc(stateNormal, '!', 'ÿ', lexSymbolProc);
            RegisterLexerProc(stateNormal, 'a', 'z', lexIdentifierProc);
            RegisterLexerProc(stateNormal, 'A', 'Z', lexIdentifierProc);
            RegisterLexerProc(stateNormal, '_', lexIdentifierProc);
            RegisterLexerProc(stateNormal, '.', lexIdentifierProc);
            RegisterLexerProc(stateNormal, '0', '9', lexIdentifierProc);
            // '+' and '-' are sent back to symbols after the digit range, so in normal state they
            // are not identifiers.
            RegisterLexerProc(stateNormal, new[] { '+', '-' }, lexSymbolProc);
            RegisterLexerProc(stateNormal, new[] { '"', '\'' }, lexStringProc);
            // '/' goes to the comment lexer, which falls back to a symbol when no '*' follows.
            RegisterLexerProc(stateNormal, '/', lexCommentProc);
            RegisterLexerProc(stateString, lexStringEndProc);

            // Property state.
            RegisterLexerProc(stateProperty, lexWhitespaceProc);
            RegisterLexerProc(stateProperty, '!', 'ÿ', lexSymbolProc);
            // Property state has no string handler, so quotes there are lexed as symbols and
            // skipped.
            RegisterLexerProc(stateProperty, 'A', 'Z', lexPropertyProc);
            RegisterLexerProc(stateProperty, '_', lexPropertyProc);
            RegisterLexerProc(stateProperty, '.', lexPropertyProc);
            RegisterLexerProc(stateProperty, 'a', 'z', lexPropertyProc);
            RegisterLexerProc(stateProperty, '0', '9', lexPropertyProc);
            RegisterLexerProc(stateProperty, '/', lexCommentProc);
            // In property state '&' starts a nested selector, handled by LexProperty.
            RegisterLexerProc(stateProperty, '&', lexPropertyProc);

            // PropertyValue state.
            RegisterLexerProc(statePropertyValue, lexWhitespaceProc);
            RegisterLexerProc(statePropertyValue, '!', 'ÿ', lexSymbolProc);
            RegisterLexerProc(statePropertyValue, 'A', 'Z', lexPropertyValueProc);
            RegisterLexerProc(statePropertyValue, '_', lexPropertyValueProc);
            RegisterLexerProc(statePropertyValue, new[] { '"', '\'' }, lexStringProc);
            RegisterLexerProc(statePropertyValue, 'a', 'z', lexPropertyValueProc);
            RegisterLexerProc(statePropertyValue, '0', '9', lexPropertyValueProc);
            RegisterLexerProc(statePropertyValue, '/', lexCommentProc);

            // Comment state.
            RegisterLexerProc(stateComment, lexCommentEndProc);
        }

        /// <inheritdoc/>
        protected override int GetLexerStyle(int token)
        {
            // Every token from Open_brace to Semicolon in the enum's order is styled as
            // punctuation, so new punctuation tokens must be kept inside that range.
            if (token >= (int)CssLexerToken.Open_brace && token <= (int)CssLexerToken.Semicolon)
                return (int)SyntaxTextStyleID.Symbol;

            switch ((CssLexerToken)token)
            {
                case CssLexerToken.Identifier_Literal:
                    return IdentifierStyle;
                case CssLexerToken.Comment:
                    return (int)SyntaxTextStyleID.Comment;
                case CssLexerToken.String_Literal:
                case CssLexerToken.Char_Literal:
                    return (int)SyntaxTextStyleID.String;
                case CssLexerToken.PropertyName:
                    return PropertyNameStyle;
                case CssLexerToken.PropertyValue:
                    return PropertyValueStyle;
                default:
                    return (int)SyntaxTextStyleID.Symbol;
            }
        }

        /// <inheritdoc/>
        protected override ParserState CreateParserState()
        {
            return new CssParserState();
        }

        /// <inheritdoc/>
        protected override void SaveState(ParserState pstate)
        {
            base.SaveState(pstate);
            if (pstate is CssParserState parserState)
            {
                parserState.NestingLevel = nestingLevel;
            }
            else
            {
                // Only CssParserState may be used, since the nesting level must be saved with the
                // base state; CreateParserState always supplies one.
                throw new Exception("Expected CssParserState in SaveState");
            }
        }

        /// <inheritdoc/>
        protected override void RestoreState(ParserState pstate)
        {
            base.RestoreState(pstate);
            if (pstate is CssParserState parserState)
            {
                nestingLevel = parserState.NestingLevel;
            }
            else
            {
                throw new Exception("Expected CssParserState in RestoreState");
            }
        }

        /// <summary>
        /// Lexes the property. Property is followed by colon.
        /// </summary>
        /// <returns>The property token.</returns>
        protected virtual int LexProperty()
        {
            // A rule nested inside a block that starts with '&' is taken whole, across spaces,
            // commas, dots, colons and '>', as one Identifier_Literal, so "& > a:hover" does not
            // split into property-like tokens.
            if (CurChar() == '&')
            {
                LexChars(ch =>
                {
                    if (ch > '\x00' && ch <= '\x20')
                        return true;
                    if (IsIdentChar(ch) || ch == ',' ||
                        ch == '.' || ch == ':' || ch == '>')
                        return true;
                    return false;
                });
                State = stateProperty;
                return (int)CssLexerToken.Identifier_Literal;
            }

            LexIdent();
            int pos = currentPos;
            if (CurChar() > '\x00' && CurChar() <= '\x20')
            {
                LexSpace();
            }

            int result;
            if (CurChar() == ':')
            {
                State = stateProperty;
                result = (int)CssLexerToken.PropertyName;
            }
            else
            {
                State = stateProperty;
                result = (int)CssLexerToken.Identifier_Literal;
            }

            // Rewinds to just after the identifier so the whitespace looked at ahead is lexed as
            // its own token; the lookahead only decides between PropertyName and
            // Identifier_Literal. For "color : red" the token is "color" and it becomes
            // PropertyName because ':' follows the spaces.
            currentPos = pos;
            return result;
        }

        /// <summary>
        /// Lexes the property value.
        /// </summary>
        /// <returns>The property value token.</returns>
        protected virtual int LexPropertyValue()
        {
            LexIdent();
            this.State = statePropertyValue;
            return (int)CssLexerToken.PropertyValue;
        }
    }
}

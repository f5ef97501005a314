/*
 * Lexes and parses markup that embeds "<#" code blocks, keeping one nested VB parser and one
 * nested C# parser beside the markup lexer. The lexer State value selects who lexes: below
 * VbOffset is markup, from VbOffset up to CsOffset is VB, and CsOffset or above is C#. ParseToken,
 * ParseText and GetLexerState forward to the nested parser for that range. A "<#@" directive sets
 * the language for later blocks; each block's text is copied into that nested parser, reparsed
 * there, and its nodes are copied back under a CodeBlock node with shifted positions. Code
 * completion and block reparsing locate that CodeBlock again and route to the same nested parser.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Implements syntax parser for T4 templates.
    /// </summary>
    [ToolboxItem(false)]
    public class HtmlTemplateParser : HtmlParser
    {
        /// <summary>
        /// CodeBlock is read by LexStringEnd, to stop a string at an embedded block, and by
        /// IsTemplate, to recognise accepted completion text.
        /// </summary>
        private const string ClassBlock = "<#+";
        private const string CodeBlock = "<#";
        private const string Directive = "<#@";
        /// <summary>
        /// State bases for the nested lexers: states below 10 belong to the markup lexer, 10 to 19
        /// to the VB parser and 20 upward to the C# parser. Every dispatch in this class tests
        /// CsOffset first, because a C# state also satisfies State &gt;= VbOffset.
        /// </summary>
        protected const int CsOffset = 20;
        protected const int VbOffset = 10;
        /// <summary>
        /// Created once in the constructor and reused for every block. Each keeps its own line list
        /// and syntax tree, which ParseTemplateBody and GetParserText overwrite before each
        /// reparse.
        /// </summary>
        protected CsHtmlParser csParser;
        protected VbHtmlParser vbParser;
        /// <summary>
        /// Language chosen by the last "&lt;#@" directive lexed. ReparseText resets it to None, and
        /// DefineTemplateLanguage changes State only for Vb or Cs.
        /// </summary>
        protected TemplateLanguage template;
        /// <summary>
        /// Indicates if string is starting (without quotes).
        /// </summary>
        protected internal bool StringStart = false;
        /// <summary>
        /// InitStyles reads backCodeColor, foreCommentColor and backCommentColor. The property
        /// setters below call Update when one of these fields changes.
        /// </summary>
        private Color backCodeColor = Color.WhiteSmoke;
        private Color backDirectiveColor = Color.WhiteSmoke;
        private Color foreCommentColor = Color.Green;
        private Color backCommentColor = Color.WhiteSmoke;
        /// <summary>
        /// Entries offered by FillTemplate when markup completion asks for a member list; each
        /// string becomes the name of one list item.
        /// </summary>
        protected IList<string> templates = new List<string>();

        /// <summary>
        /// Initializes a new object of the HtmlTemplateParser class.
        /// </summary>
        public HtmlTemplateParser()
            : base()
        {
            // Both factories are virtual, so a subclass can supply its own nested parsers. They
            // run after the base constructor has returned, so both fields are still null while
            // base construction is in progress.
            vbParser = CreateVbParser();
            csParser = CreateCsParser();
        }

        /// <summary>
        /// The nested parser receives this instance so that it can read the shared completion
        /// repository and write back the owner's State when a comment opens or closes.
        /// </summary>
        protected virtual CsHtmlParser CreateCsParser()
        {
            return new CsHtmlParser(this);
        }

        /// <summary>
        /// VB counterpart of CreateCsParser; it is called first in the constructor, before the C#
        /// parser exists.
        /// </summary>
        protected virtual VbHtmlParser CreateVbParser()
        {
            return new VbHtmlParser(this);
        }

        /// <summary>
        /// Reparse text without clearing tokens.
        /// </summary>
        public override void ReparseText()
        {
            // Clearing the language first makes a full reparse start with no language chosen. Code
            // blocks lexed before the first "<#@" directive then keep whatever State the markup
            // lexer left.
            template = TemplateLanguage.None;
            base.ReparseText();
        }

        /// Parses text from specified state.
        /// <param name="state">Lexer state.</param>
        /// <param name="line">Parsing line.</param>
        /// <param name="str">Parsing text.</param>
        /// <param name="colorData">Returning formatted string items info.</param>
        /// <returns>Returning lexer state.</returns>
        public override int ParseText(int state, int line, string str,
            ref StringItemInfo[] colorData)
        {
            // The flag is cleared at the start of each line, so LexString goes through the base
            // lexer unless LexStringEnd sets the flag again on this line.
            StringStart = false;
            return base.ParseText(state, line, str, ref colorData);
        }

        /// <summary>
        /// Deep-copies a node from a nested parser's tree into this tree under parent, recursing
        /// through its children. Every position (start, end, attribute and error positions) goes
        /// through ShiftPoint with pos, the block's start in the template. Row 0 of the nested text
        /// therefore gains pos.X columns, and all rows gain pos.Y.
        /// </summary>
        protected virtual void AddTemplateNode(ISyntaxNode parent, ISyntaxNode node, Point pos)
        {
            ISyntaxNode newNode = new SyntaxNode(ShiftPoint(node.Position, pos),
                node.Name, node.NodeType, node.Options);
            // The SyntaxNode constructor takes only the start position, so the end point is
            // shifted and set separately.
            newNode.Range.EndPoint = ShiftPoint(node.Range.EndPoint, pos);
            parent.AddChild(newNode);
            if(node.HasAttributes)
            {
                foreach(ISyntaxAttribute attr in node.AttributeList)
                {
                    newNode.AddAttribute(new SyntaxAttribute(ShiftPoint(attr.Position,
                        pos), attr.Name, attr.Value));
                }
            }

            if(node.HasErrors)
            {
                foreach(ISyntaxError attr in node.ErrorList)
                {
                    newNode.AddError(new SyntaxError(ShiftPoint(attr.Position,
                        pos), attr.Name, attr.Description));
                }
            }

            // Children are copied after the new node has been attached, so each recursive call
            // receives a parent that is already in the tree.
            if(node.HasChildren)
            {
                foreach(ISyntaxNode child in node.ChildList)
                {
                    AddTemplateNode(newNode, child, pos);
                }
            }
        }

        /// <summary>
        /// Called when a "&lt;#@" directive is lexed. It lowercases the whole source and looks for
        /// language="vb" first, so text containing both settings selects VB; text with neither
        /// leaves template unchanged. The chosen nested parser registers its assemblies each time
        /// this runs.
        /// </summary>
        protected void CheckTemplate()
        {
            if(source.ToLower().Contains("language=\"vb\""))
            {
                template = TemplateLanguage.Vb;
                vbParser.RegisterAllAssemblies();
            }
            else if(source.ToLower().Contains("language=\"c#\""))
            {
                template = TemplateLanguage.Cs;
                csParser.RegisterAllAssemblies();
            }
        }

        /// <summary>
        /// Moves the lexer into the chosen language's base state so the following tokens go to that
        /// nested lexer. With TemplateLanguage.None no case matches, and State is left as it is.
        /// </summary>
        protected void DefineTemplateLanguage()
        {
            switch(template)
            {
            case TemplateLanguage.Vb:
                State = VbOffset;
                break;
            case TemplateLanguage.Cs:
                State = CsOffset;
                break;
            }
        }

        /// <summary>
        /// Lexes "&lt;#" blocks: a "&lt;#@" directive names the template's language; the code of
        /// any other block is lexed in that language's states.
        /// </summary>
        protected override int LexTag()
        {
            // The check runs before base.LexTag advances the position: the tag counts as a code
            // block only when the current character is '#' and follows '<'.
            bool block = source[currentPos] == '#' && currentPos > 0 && source[currentPos - 1] == '<';
            int symbol = base.LexTag();
            if (block && symbol == (int)HtmlLexerToken.Code)
            {
                // An '@' at the character where the base lexer stopped marks a directive, which
                // sets the language. Any other code block moves State into that language's range.
                if (currentPos < source.Length && source[currentPos] == '@')
                    CheckTemplate();
                else
                    DefineTemplateLanguage();
            }

            return symbol;
        }

        /// <summary>
        /// Parses a block lexed in a code state with the parser of its language.
        /// </summary>
        protected override bool ParseBody()
        {
            // The ranges are half-open: C# owns [CsOffset, int.MaxValue) and VB owns [VbOffset,
            // CsOffset). ParseTemplateBody keeps consuming tokens while State stays inside the
            // range passed here.
            if (State >= CsOffset)
                return ParseTemplateBody(csParser, CsOffset, int.MaxValue, "CS");
            if (State >= VbOffset)
                return ParseTemplateBody(vbParser, VbOffset, CsOffset, "VB");
            return base.ParseBody();
        }

        /// <summary>
        /// Copies the root UsingList built by UpdateUsingList into a fresh UsingList child of node,
        /// so each code block carries the namespaces collected so far. Names lose their double
        /// quotes, so "\"System.IO\"" becomes System.IO, and every copy sits at Point.Empty.
        /// Nothing is added when the root has no UsingList.
        /// </summary>
        protected void GetUsingList(ISyntaxNode node)
        {
            ISyntaxNode usingList = SyntaxTree.Root.FindNode(
                HtmlNodeType.UsingList);
            if(usingList !=null)
            {
                ISyntaxNode list = new SyntaxNode(Point.Empty,
                    string.Empty, HtmlNodeType.UsingList);
                if(usingList.HasChildren)
                {
                    foreach(ISyntaxNode child in usingList.ChildList)
                    {
                        list.AddChild(new SyntaxNode(Point.Empty,
                            child.Name.Replace("\"", string.Empty),
                            HtmlNodeType.Using));
                    }
                }
                node.AddChild(list);
            }
        }

        protected override bool ParseOpenTag()
        {
            // The opening token is recorded as a "Token" attribute and the tag is parsed. Only
            // then is the using list updated, because UpdateUsingList reads the attribute nodes
            // that ParseTag has just produced.
            ISyntaxNode node = new SyntaxNode(
                TokenPosition, string.Empty, XmlNodeType.OpenTag);
            AddNode(node);
            node.AddAttribute(new SyntaxAttribute(TokenPosition,
                "Token", Token));
            bool ok = ParseTag(node);
            UpdateUsingList(node);
            return ok;
        }

        protected override bool ParseTag(ISyntaxNode node)
        {
            bool ok = true;
            MoveNext();
            // A "?" right after the opening token marks a directive-style tag, which never
            // receives the scope-end attribute below.
            bool directive = TokenString == "?";
            // The node is pushed so that nodes parsed in the body become its children. The finally
            // block pops it even if ParseTagBody throws, which keeps the tree's stack balanced.
            SyntaxTree.Push(node);
            try
            {
                if (!ParseTagBody())
                    ok = false;
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            if (!directive)
            {
                // A tag that ends on a later row than it started gets a DefinitionScopeEnd
                // attribute at its end. A tag opened on row 3 and closed on row 5 gets one; a
                // single-row tag does not.
                if (node.Range.EndPoint.Y != node.Range.StartPoint.Y)
                {
                    node.AddAttribute(new SyntaxAttribute(prevPosition,
                        SyntaxConsts.DefinitionScopeEnd, null));
                }
            }
            return ok;
        }

        /// <summary>
        /// Consumes one code block and rebuilds it as a CodeBlock node. templateNode is the node
        /// current on entry, and its end is stretched to the block's end. pos is prevPosition after
        /// the first MoveNext, and the loop advances until State leaves [startOffset, endOffset) or
        /// the input ends.
        /// </summary>
        protected virtual bool ParseTemplateBody(ISyntaxParser parser,
            int startOffset, int endOffset, string language)
        {
            ISyntaxNode templateNode = SyntaxTree.Current;
            MoveNext();
            Point pos = prevPosition;
            while (!Eof && State >= startOffset && State < endOffset)
                MoveNext();

            parser.Strings.Clear();
            // The last row is cut before the first, so both cuts use template columns when the
            // block sits on one row. For "ab<# x #>" with pos.X 4 and prevPosition.X 7,
            // Substring(0, 7) gives "ab<# x " and Substring(4) then gives " x ". Cutting the start
            // first would leave five characters, too few for index 7.
            for (int i = pos.Y; i <= prevPosition.Y; i++)
            {
                string s = Strings[i];
                if(i == prevPosition.Y)
                    s = s.Substring(0, prevPosition.X);
                if(i == pos.Y)
                    s = s.Substring(pos.X);
                parser.Strings.Add(s);
            }
            // The language attribute lets GetTemplateNode pick the same nested parser later.
            // GetUsingList runs before AddNode, so the namespace list is in place when the node
            // joins the tree.
            var node = new SyntaxNode(pos, string.Empty, HtmlNodeType.CodeBlock);
            node.AddAttribute(new SyntaxAttribute(Point.Empty, "language", language));
            GetUsingList(node);
            node.AddAttribute(new SyntaxAttribute(pos, SyntaxConsts.BlockScope, null));
            AddNode(node);
            // The nested parser reparses only the copied text, so its positions start at row 0,
            // column 0. AddTemplateNode shifts them back by pos.
            parser.ReparseText();
            if (parser.SyntaxTree.Root.HasChildren)
            {
                foreach (var child in parser.SyntaxTree.Root.ChildList)
                {
                    AddTemplateNode(node, child, pos);
                }
            }
            // When the current token is 23 it is consumed first, so prevPosition, and with it both
            // end points set below, lies after that token.
            if (Token == 23)
                MoveNext();
            node.Range.EndPoint = prevPosition;
            templateNode.Range.EndPoint = prevPosition;
            return true;
        }

        /// <summary>
        /// Hands the token to a nested lexer whenever State is in a code range. The markup lexer's
        /// position variables are passed by reference, so the nested lexer advances this parser's
        /// position directly.
        /// </summary>
        protected override void ParseToken(LexerProc proc, ref int pos, ref int token,
            ref int currentPos, ref int tokenPos, ref int style, ref int state)
        {
            if (State >= CsOffset)
            {
                csParser.DoParseToken(source, proc, ref pos, ref token,
                    ref currentPos, ref tokenPos, ref style, ref state);
                return;
            }
            if(State >= VbOffset)
            {
                vbParser.DoParseToken(source, proc, ref pos, ref token,
                    ref currentPos, ref tokenPos, ref style, ref state);
                return;
            }
            base.ParseToken(proc, ref pos, ref token,
                ref currentPos, ref tokenPos, ref style, ref state);
        }

        /// <summary>
        /// Maps a point from a nested parser's text back to the template. Only row 0 begins
        /// mid-line, at srcPos.X, so only its columns move; every row moves down by srcPos.Y. With
        /// srcPos (4, 7), the point (3, 0) becomes (7, 7) and (2, 1) becomes (2, 8).
        /// </summary>
        protected Point ShiftPoint(Point destPos, Point srcPos)
        {
            return new Point(destPos.X + (destPos.Y == 0? srcPos.X : 0),
                destPos.Y + srcPos.Y);
        }

        /// <summary>
        /// Collects namespace values from parsed tags into one UsingList node under the root.
        /// The list is created on first use. Values are appended without checking for duplicates,
        /// and every entry gets the current token position.
        /// </summary>
        protected void UpdateUsingList(ISyntaxNode tagNode)
        {
            ISyntaxNode list = SyntaxTree.Root.FindNode(
                HtmlNodeType.UsingList);
            if (list == null)
            {
                list = new SyntaxNode(Point.Empty, string.Empty, HtmlNodeType.UsingList);
                SyntaxTree.Root.AddChild(list);
            }

            var assemblies = tagNode.FindNode(XmlNodeType.Attribute);
            if (assemblies != null && assemblies.HasChildren)
            {
                foreach (var node in assemblies.ChildList)
                {
                    // Only attributes named "namespace" contribute. Their value is read from
                    // the value attribute the markup parser gives them.
                    if (node.NodeType != XmlNodeType.AttributeValue || node.Name != "namespace")
                        continue;
                    foreach (var attr in node.AttributeList)
                    {
                        // The value sits on an attribute whose name equals the text of the enum
                        // member XmlNodeType.AttributeValue. Any other attribute on the value node
                        // is skipped.
                        if (attr.Name != XmlNodeType.AttributeValue.ToString())
                            continue;
                        // The name keeps any quotes the markup parser left in the value.
                        // GetUsingList strips double quotes when it copies the list into a code
                        // block.
                        string name = attr.Value.ToString();
                        list.AddChild(new SyntaxNode(TokenPosition,
                            name, HtmlNodeType.Using));
                    }
                }
            }
        }

        ///<inheritdoc/>
        protected override int LexString()
        {
            // When LexStringEnd has left StringStart set, one character is consumed and the string
            // is closed without calling the base lexer. State becomes 1, the flag is cleared, and
            // the value of VbOffset is returned.
            if (StringStart)
            {
                currentPos++;
                State = 1;
                StringStart = false;
                return VbOffset;
            }
            return base.LexString();
        }

        ///<inheritdoc/>
        protected override int LexStringEnd(char endChar)
        {
            // Scans the current line for the closing endChar. For double quotes a doubled ""
            // counts as string text: in a""b" the pair is skipped and the scan ends after the
            // final quote. A closing quote ends the string with State 1 and StringStart cleared. A
            // "<#" before it stops the scan at the block with State 1 and StringStart still set.
            // Reaching the line's end sets State 5 for double quotes, so the string carries on;
            // other quote characters leave State alone.
            StringStart = true;
            int l = source.Length;
            while (currentPos < l)
            {
                if (source[currentPos] == endChar)
                {
                    currentPos++;
                    // A quote at the very end of the line, or any endChar other than a double
                    // quote, closes the string at once. Only a double quote followed by another
                    // character is checked for doubling.
                    if (currentPos < l && endChar == '\"')
                    {
                        if (source[currentPos] == '\"')
                        {
                            currentPos++;
                        }
                        else
                        {
                            State = 1;
                            StringStart = false;
                            return VbOffset;
                        }
                    }
                    else
                    {
                        State = 1;
                        StringStart = false;
                        return VbOffset;
                    }
                }
                else
                {
                    // Checked before advancing, so a "<#" inside an unfinished string stops the
                    // string at that point and is not consumed as part of it.
                    if(source.Substring(currentPos).StartsWith(CodeBlock))
                    {
                        State = 1;
                        return VbOffset;
                    }
                    currentPos++;
                }
            }
            if (endChar == '\"')
                State = 5;
            return VbOffset;
        }

        /// <summary>
        /// Processing of comments.
        /// </summary>
        protected override int LexComment()
        {
            currentPos++;
            return 3;
        }

        /// <summary>
        /// Processing of comment terminating character.
        /// </summary>
        protected override int LexCommentEnd()
        {
            // Scans for the "--#>" terminator. If it sits where this call started, it is consumed,
            // State returns to 0 and 22 is returned. If it is found later, the scan stops in front
            // of it and returns 11, so the next call handles the terminator alone. For "abc--#>"
            // starting at 0, the first call stops at 3 with 11 and the second consumes to 7 with
            // 22. With no terminator the rest of the line is consumed and State stays, so the
            // comment continues on the next line.
            int lexStyle = 11;
            int l = source.Length;
            char c = source[currentPos];
            int oldPos = currentPos;
            if (currentPos < l)
            {
                while (currentPos < l)
                {
                    // The test currentPos < l - 3 requires all four terminator characters to fit
                    // on the line; a partial "--#" at the line's end is treated as comment text.
                    if (currentPos < (l - 3) && source[currentPos] == '-'
                        && source[currentPos + 1] == '-'
                        && source[currentPos + 2] == '#'
                        && source[currentPos + 3] == '>')
                    {
                        if (oldPos != currentPos)
                            return 11;
                        currentPos += 4;
                        lexStyle = 22;
                        State = 0;
                        break;
                    }
                    currentPos++;
                }
            }
            else
                currentPos++;
            return lexStyle;
        }

        /// <summary>
        /// Gets or sets backcolor for code sections.
        /// </summary>
        public Color BackCodeColor
        {
            get
            {
                return backCodeColor;
            }
            set
            {
                // Update is called only when the color actually changes; assigning the current
                // value skips it.
                if (backCodeColor != value)
                {
                    backCodeColor = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Gets or sets backcolor for directive sections.
        /// </summary>
        public Color BackDirectiveColor
        {
            get
            {
                return backDirectiveColor;
            }
            set
            {
                if (backDirectiveColor != value)
                {
                    backDirectiveColor = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Gets or sets forecolor for comments.
        /// </summary>
        public Color ForeCommentColor
        {
            get
            {
                return foreCommentColor;
            }
            set
            {
                // InitStyles builds the markup group's comment style from this field together with
                // backCommentColor.
                if (foreCommentColor != value)
                {
                    foreCommentColor = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Gets or sets backcolor for comments.
        /// </summary>
        public Color BackCommentColor
        {
            get
            {
                return backCommentColor;
            }
            set
            {
                // Paired with ForeCommentColor as the background of the markup group's comment
                // style in InitStyles.
                if (backCommentColor != value)
                {
                    backCommentColor = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Returns strings used as multiline comment start and end.
        /// </summary>
        public override bool GetMultiLineComment(out string start, out string end)
        {
            // These delimiters match the "<#--" opener recognised by the nested LexHtmlComment
            // methods and the "--#>" terminator that LexCommentEnd and the nested
            // LexHtmlCommentEnd methods scan for.
            start = "<#--";
            end = "--#>";
            return true;
        }

        /// <summary>
        /// Creates list of code completion items for parser object.
        /// </summary>
        public override void CodeCompletion(string text, StringItemInfo[] textData,
            Point position, bool useThread, CodeCompletionArgs e)
        {
            // parser defaults to the VB parser and becomes the C# parser only when GetTemplateNode
            // finds a block whose language attribute is "CS". Inside a block, the whole template
            // is reparsed, the block's rows are copied into the nested parser, and completion runs
            // there with the row made relative to the block and clamped at 0. Position (12, 9) in
            // a block starting on row 7 becomes (12, 2). The start, display and end positions are
            // then set back to the template position.
            ISyntaxParser parser = vbParser;
            ISyntaxNode node = GetTemplateNode(position, ref parser);
            if(node != null)
            {
                ReparseText();
                GetParserText(parser, node);
                parser.CodeCompletion(text, textData, new Point(position.X,
                    Math.Max(0, position.Y - node.Range.StartPoint.Y)), useThread, e);
                e.StartPosition = position;
                e.DisplayPosition = position;
                e.EndPosition = position;
                return;
            }
            // Outside code blocks, a member-list request shows the templates list through
            // FillTemplate; every other completion type goes to the markup parser.
            CodeCompletionType type = GetCompletionType(e);
            if (type == CodeCompletionType.ListMembers)
            {
                e.CompletionType = type;
                FillTemplate(e);
            }
            else
                base.CodeCompletion(text, textData, position, useThread, e);
        }

        /// <summary>
        /// Creates repository for code completion.
        /// </summary>
        public override ICodeCompletionRepository CreateRepository()
        {
            // When this T4Repository serves as CompletionRepository, the nested VbRepositoryEx and
            // CsRepositoryEx receive it as their owner and fall back to it for lookups they cannot
            // answer themselves.
            return new T4Repository(CaseSensitive, SyntaxTree);
        }

        /// <summary>
        /// Gets code completion type of character.
        /// </summary>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            // '(' requests parameter info; every other character follows the markup parser's
            // rules.
            if (ch == '(')
                return CodeCompletionType.ParameterInfo;
            return base.GetCompletionType(ch);
        }

        /// <summary>
        /// Parses text from specified state per one token.
        /// </summary>
        /// <param name="state">Start lexer state.</param>
        /// <param name="line">Line number of parsing text.</param>
        /// <param name="s">Parsing text.</param>
        /// <param name="pos">Position in parsing text.</param>
        /// <param name="len">Token length.</param>
        /// <param name="token">Lexem type.</param>
        /// <returns>New lexen state.</returns>
        public override int ParseText(int state,
            int line, string s, ref int pos, ref int len, ref int token)
        {
            // ParseToken and GetLexerState test the State property, but this overload routes on
            // the state argument passed in. A caller resuming a line in state 20 or above
            // therefore reaches the C# parser directly.
            if(state >= CsOffset)
                return csParser.ParseText(state,
                   line, s, ref pos, ref len, ref token);
            if(state >= VbOffset)
                return vbParser.ParseText(state,
                    line, s, ref pos, ref len, ref token);
            return base.ParseText(state,
                line, s, ref pos, ref len, ref token);
        }

        /// <summary>
        /// Reparses specified syntax block at specified position.
        /// </summary>
        /// <param name="position">Position in text.</param>
        public override bool ReparseBlock(Point position)
        {
            // Reparses the block enclosing position in place. The lexer restarts at the node's
            // start in state 0, the node's content is cleared, and ParseTag fills it again, so the
            // node keeps its place in the tree. Returns false, and changes nothing, when no
            // CodeBlock encloses the position.
            ISyntaxParser parser = vbParser;
            ISyntaxNode node = GetTemplateNode(position, ref parser);
            if(node != null)
            {
                Reset(node.Position.Y, node.Position.X, 0);
                node.Clear();
                MoveNext();
                ParseTag(node);
            }
            return node != null;
        }

        /// <summary>
        /// Resets lexer and stops parsing.
        /// </summary>
        public override void Reset(int line, int pos, int state)
        {
            // StringStart is cleared together with the lexer, so LexString after a restart goes
            // through the base lexer.
            StringStart = false;
            base.Reset(line, pos, state);
        }

        /// <summary>
        /// Resets CodeCompletionChars option to its default value.
        /// </summary>
        public override void ResetCodeCompletionChars()
        {
            // The defaults set by this method and by ResetOptions are the values that the two
            // ShouldSerialize methods below compare against, so only changed values are
            // serialized.
            CodeCompletionChars = SyntaxConsts.DefaultHtmlCodeCompletionChars.ToCharArray();
        }

        /// <summary>
        /// Resets lexer options to their default values.
        /// </summary>
        public override void ResetOptions()
        {
            Options = SyntaxConsts.DefaultHtmlSyntaxOptions;
        }

        /// <summary>
        /// Registers specified assembly in the repository.
        /// </summary>
        public virtual void RegisterAssembly(System.Reflection.Assembly assembly)
        {
            (CompletionRepository as T4Repository)?.RegisterAssembly(assembly);
        }

        /// <summary>
        /// Registers assembly with specified name in the repository.
        /// </summary>
        public virtual bool RegisterAssembly(string name)
        {
            // These register and unregister methods act only when CompletionRepository is a
            // T4Repository. Otherwise the void overload does nothing and the others return false.
            return (CompletionRepository as T4Repository)?.RegisterAssembly(name) ?? false;
        }

        /// <summary>
        /// Attempts to remove specified assembly from the repository.
        /// </summary>
        public virtual bool UnregisterAssembly(System.Reflection.Assembly assembly,
            bool removeReferences)
        {
            return (CompletionRepository as T4Repository)?.UnregisterAssembly(
                assembly, removeReferences) ?? false;
        }

        /// <summary>
        /// Attempts to remove specified assembly from the repository.
        /// </summary>
        public virtual bool UnregisterAssembly(string name, bool removeReferences)
        {
            return (CompletionRepository as T4Repository)?.UnregisterAssembly(
                name, removeReferences) ?? false;
        }

        /// <summary>
        /// Determines if Options object should be serialized.
        /// </summary>
        public override bool ShouldSerializeOptions()
        {
            return Options != SyntaxConsts.DefaultHtmlSyntaxOptions;
        }

        /// <summary>
        /// Determines if CodeCompletionChars object should be serialized.
        /// </summary>
        public override bool ShouldSerializeCodeCompletionChars()
        {
            // The char array is compared as a string, so the same characters in the same order
            // count as the default.
            return new string(CodeCompletionChars)
                != SyntaxConsts.DefaultHtmlCodeCompletionChars;
        }

        protected virtual void FillTemplate(CodeCompletionArgs e)
        {
            IListMembers list = new ListMembers();
            list.ShowDescriptions = true;
            list.ShowResults = false;
            list.ShowQualifiers = false;
            list.UseHtmlFormatting = false;
            foreach(var i in templates)
            {
                list.AddListMember().Name = i;
            }
            e.Interval = SyntaxConsts.DefaultCompletionDelay;
            // The range becomes the one column before the caret. A start of (5, 2) gives an end of
            // (5, 2) and a new start of (4, 2), so the accepted entry covers that single
            // character.
            e.EndPosition = e.StartPosition;
            e.StartPosition = new Point(e.StartPosition.X - 1,
                e.StartPosition.Y);
            // On close, DoClosePopup appends the closing part of a block when an entry starting
            // with "<#" is accepted.
            list.ClosePopup += DoClosePopup;
            // The popup is requested only when at least one template exists; with an empty
            // templates list, NeedShow is false.
            e.NeedShow = list.Count > 0;
            e.Provider = list;
            e.ToolTip = false;
        }

        /// <summary>
        /// Gets lexer state object using the provided state.
        /// </summary>
        protected override SyntaxParser.LexerState GetLexerState(int state)
        {
            // Each nested parser looks the state up in its own table, so states of 10 and above
            // are resolved by the parser whose InitLexer registered procs for them.
            if (State >= CsOffset)
                return csParser.GetState(state);
            if (State >= VbOffset)
                return vbParser.GetState(state);
            return base.GetLexerState(state);
        }

        /// <summary>
        /// Gets lexer style using the provided token.
        /// </summary>
        protected override int GetLexerStyle(int token)
        {
            // Markup tokens 17 to 23 share style 8. The nested parsers map their own tokens 21 to
            // 23 to StyleOffset + 8 instead.
            if (token >= 17 && token <= 23)
                return 8;
            return base.GetLexerStyle(token);
        }

        protected virtual void GetParserText(ISyntaxParser parser, ISyntaxNode node)
        {
            parser.Strings.Clear();
            
            // Copies the lines from the block's first row to its last row inclusive, with the
            // markup before the block on its first row and after it on its last row blanked, so
            // columns stay those of the template. Callers must therefore shift only rows.
            for (int i = node.Range.StartPoint.Y; i <= node.Range.EndPoint.Y; i++)
            {
                string s = Strings[i];
                if (i == node.Range.EndPoint.Y)
                    s = s.Substring(0, Math.Min(node.Range.EndPoint.X, s.Length));
                if (i == node.Range.StartPoint.Y)
                {
                    // A first row "ab<#=x" with StartPoint.X 4 becomes four spaces followed by
                    // "=x", so "x" stays in column 5.
                    int x = Math.Min(node.Range.StartPoint.X, s.Length);
                    s = new string(' ', x) + s.Substring(x);
                }
                parser.Strings.Add(s);
            }
        }

        /// <summary>
        /// Walks up from the node at position to the nearest CodeBlock. A "CS" or "VB" language
        /// attribute sets parser to the matching nested parser. Any other value, or no attribute,
        /// leaves parser as passed in, but the block is still returned. Returns null when neither
        /// the node nor any ancestor is a CodeBlock.
        /// </summary>
        protected ISyntaxNode GetTemplateNode(Point position, ref ISyntaxParser parser)
        {
            ISyntaxNode node = GetNodeAt(position);
            while (node != null)
            {
                if (IsTemplateNode(node))
                {
                    ISyntaxAttribute lang = node.FindAttribute("language");
                    if (lang == null)
                        break;
                    switch (lang.Value.ToString())
                    {
                        case "CS":
                            parser = csParser;
                            break;
                        case "VB":
                            parser = vbParser;
                            break;
                    }
                    break;
                }
                node = node.Parent;
            }
            return node;
        }

        ///<inheritdoc/>
        protected override void InitStyles()
        {
            // Registers three groups of twelve styles in the same order: markup, then VB code,
            // then C# code. The code groups use backCodeColor as background where the markup group
            // uses defaults. 12 and 24, the numbers of styles registered before the VB and C#
            // groups, are the StyleOffset values the nested parsers add in GetLexerStyle.
            AddStyle(StringConsts.IdentsInternalName, SyntaxConsts.DefaultIndentsForeColor);
            AddStyle(StringConsts.NumbersInternalName, SyntaxConsts.DefaultNumbersForeColor);
            AddStyle(StringConsts.ReswordsInternalName, SyntaxConsts.DefaultReswordForeColor);
            // Markup comments take both colors from fields, so ForeCommentColor and
            // BackCommentColor feed into this style.
            AddStyle(StringConsts.CommentsInternalName, foreCommentColor, backCommentColor,
                LexFontStyle.None, true);
            AddStyle(StringConsts.XMLCommentsInternalName, SyntaxConsts.DefaultXmlCommentsForeColor,
                LexFontStyle.None, false);
            AddStyle(StringConsts.SymbolsInternalName, SyntaxConsts.DefaultSymbolForeColor);
            AddStyle(StringConsts.WhiteSpaceInternalName, Color.Empty);
            AddStyle(StringConsts.StringsInternalName, SyntaxConsts.DefaultStringsForeColor,
                LexFontStyle.None, false);
            AddStyle(StringConsts.DirectivesInternalName, Color.Black, Color.Yellow, LexFontStyle.None, false);
            AddStyle(StringConsts.HTMLParamsInternalName, SyntaxConsts.DefaultHtmlParamsForeColor);
            AddStyle(StringConsts.SyntaxErrorsInternalName, SyntaxConsts.DefaultSyntaxErrorsForeColor);
            AddStyle(StringConsts.CodeSnippetsInternalName,
                Color.Black, SyntaxConsts.DefaultCodeSnippetBackColor, LexFontStyle.None, false);

            // VB group, reached through VbHtmlParser.GetLexerStyle with StyleOffset 12.
            AddStyle(StringConsts.IdentsInternalName + "VB", SyntaxConsts.DefaultIndentsForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.NumbersInternalName, SyntaxConsts.DefaultNumbersForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.ReswordsInternalName, SyntaxConsts.DefaultReswordForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.CommentsInternalName, SyntaxConsts.DefaultCommentsForeColor,
                backCodeColor, LexFontStyle.None, true);
            AddStyle(StringConsts.XMLCommentsInternalName, SyntaxConsts.DefaultXmlCommentsForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.SymbolsInternalName, SyntaxConsts.DefaultSymbolForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.WhiteSpaceInternalName, Color.Empty,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.StringsInternalName, SyntaxConsts.DefaultStringsForeColor,
                backCodeColor, LexFontStyle.None, true);
            AddStyle(StringConsts.DirectivesInternalName, Color.Black, Color.Yellow,
                LexFontStyle.None, false);
            AddStyle(StringConsts.HTMLParamsInternalName, SyntaxConsts.DefaultHtmlParamsForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.SyntaxErrorsInternalName, SyntaxConsts.DefaultSyntaxErrorsForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.CodeSnippetsInternalName, Color.Black,
                SyntaxConsts.DefaultCodeSnippetBackColor, LexFontStyle.None, false);

            // C# group, reached through CsHtmlParser.GetLexerStyle with StyleOffset 24.
            AddStyle(StringConsts.IdentsInternalName + "C#", SyntaxConsts.DefaultIndentsForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.NumbersInternalName, SyntaxConsts.DefaultNumbersForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.ReswordsInternalName, SyntaxConsts.DefaultReswordForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.CommentsInternalName, SyntaxConsts.DefaultCommentsForeColor,
                backCodeColor, LexFontStyle.None, true);
            AddStyle(StringConsts.XMLCommentsInternalName, SyntaxConsts.DefaultXmlCommentsForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.SymbolsInternalName, SyntaxConsts.DefaultSymbolForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.WhiteSpaceInternalName, Color.Empty,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.StringsInternalName, SyntaxConsts.DefaultStringsForeColor,
                backCodeColor, LexFontStyle.None, true);
            AddStyle(StringConsts.DirectivesInternalName, Color.Black, Color.Yellow,
                LexFontStyle.None, false);
            AddStyle(StringConsts.HTMLParamsInternalName, SyntaxConsts.DefaultHtmlParamsForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.SyntaxErrorsInternalName, SyntaxConsts.DefaultSyntaxErrorsForeColor,
                backCodeColor, LexFontStyle.None, false);
            AddStyle(StringConsts.CodeSnippetsInternalName, Color.Black,
                SyntaxConsts.DefaultCodeSnippetBackColor, LexFontStyle.None, false);
        }

        protected virtual bool IsTemplateNode(ISyntaxNode node)
        {
            // Decides where GetTemplateNode stops walking up. ParseTemplateBody creates CodeBlock
            // nodes, so each parsed block matches.
            return node.NodeType == HtmlNodeType.CodeBlock;
        }

        private void DoClosePopup(object sender, ClosingEventArgs e)
        {
            // When an accepted entry begins with "<#", a space, the caret symbol, another space
            // and the closing text are appended. So "<#=" becomes "<#= " + caret + " #>", while
            // "<#--" gets "--#>". Other entries and cancelled popups stay unchanged.
            string suffix;
            if (e.Accepted && IsTemplate(e.Text, out suffix))
            {
                e.Text += string.Format(" {0} {1}",
                    SyntaxConsts.DefaultCaretSymbol, suffix);
            }
        }

        private bool IsTemplate(string text, out string suffix)
        {
            // suffix is assigned for every text, including texts that return false. A "<#--" start
            // selects the comment terminator; any other start gives "#>".
            suffix = text.StartsWith("<#--")? "--#>" : "#>";
            return text.StartsWith(CodeBlock);
        }

        /// <summary>
        /// VB completion repository that consults its owner when its own lookups fail. Registered
        /// objects and types are looked up here first and then in the owner, if the owner is a
        /// T4Repository; with any other owner, or none, the fallbacks are skipped.
        /// </summary>
        public class VbRepositoryEx : VbRepository
        {
            private ICodeCompletionRepository owner;

            public VbRepositoryEx(ICodeCompletionRepository owner,
                bool caseSensitive, ISyntaxTree syntaxTree) :
                base(caseSensitive, syntaxTree)
            {
                this.owner = owner;
            }

            public override object GetRegisteredObject(string name)
            {
                object result = base.GetRegisteredObject(name);
                if (result == null && owner is T4Repository)
                    result = (owner as T4Repository).GetRegisteredObject(name);
                return result;
            }

            public override object GetRegisteredType(string name)
            {
                object result = base.GetRegisteredType(name);
                if (result == null && owner is T4Repository)
                    result = (owner as T4Repository).GetRegisteredType(name);
                return result;
            }

            /// <summary>
            /// Resolution order: a null or empty name gives null; next come registered types, here
            /// and then in the owner; then the types in this repository's Assemblies, and last the
            /// owner's Assemblies. FixupArrayType is applied to the name before each assembly
            /// search.
            /// </summary>
            public override object GetTypeByName(string type)
            {
                if (type == null || type == string.Empty)
                    return null;
                object result = GetRegisteredType(type);
                if (result != null)
                    return result;
                result = NetTypes.GetTypeByName(FixupArrayType(type),
                    Assemblies, CaseSensitive);
                if (result == null && owner is T4Repository)
                    result = NetTypes.GetTypeByName(FixupArrayType(type),
                    (owner as T4Repository).Assemblies, CaseSensitive);
                return result;
            }

            /// <summary>
            /// Starts from the base namespace list and appends each namespace found in the owner's
            /// Assemblies as a NetNamespace created with true.
            /// </summary>
            protected virtual IList<INetNamespace> GetNamespacesInternal()
            {
                IList<INetNamespace> result = base.GetNamespaces();
                var o = owner as T4Repository;
                if (o != null)
                {
                    var list = NetTypes.GetNamespaces(o.Assemblies.ToArray());
                    foreach (string i in list)
                        result.Add(new NetNamespace(i, true));
                }
                return result;
            }

            protected override IList<INetNamespace> GetNamespaces()
            {
                return GetNamespacesInternal();
            }

            /// <summary>
            /// Both overrides return the same list; this one does not use node, system or all.
            /// </summary>
            protected override IList<INetNamespace> GetNamespaces(ISyntaxNode node, bool system, bool all)
            {
                return GetNamespacesInternal();
            }
        }

        /// <summary>
        /// C# counterpart of VbRepositoryEx, with the same fallback to an owning T4Repository for
        /// objects, types, type names and namespaces.
        /// </summary>
        public class CsRepositoryEx : CsRepository
        {
            private ICodeCompletionRepository owner;

            public CsRepositoryEx(ICodeCompletionRepository owner,
                bool caseSensitive, ISyntaxTree syntaxTree) :
                base(caseSensitive, syntaxTree)
            {
                this.owner = owner;
            }

            public override object GetRegisteredObject(string name)
            {
                object result = base.GetRegisteredObject(name);
                if (result == null && owner is T4Repository)
                    result = (owner as T4Repository).GetRegisteredObject(name);
                return result;
            }

            public override object GetRegisteredType(string name)
            {
                object result = base.GetRegisteredType(name);
                if (result == null && owner is T4Repository)
                    result = (owner as T4Repository).GetRegisteredType(name);
                return result;
            }

            public override object GetTypeByName(string type)
            {
                if (type == null || type == string.Empty)
                    return null;
                object result = GetRegisteredType(type);
                if (result != null)
                    return result;
                result = NetTypes.GetTypeByName(FixupArrayType(type),
                    Assemblies, CaseSensitive);
                if (result == null && owner is T4Repository)
                    result = NetTypes.GetTypeByName(FixupArrayType(type),
                    (owner as T4Repository).Assemblies, CaseSensitive);
                return result;
            }

            protected virtual IList<INetNamespace> GetNamespacesInternal()
            {
                IList<INetNamespace> result = base.GetNamespaces();
                var o = owner as T4Repository;
                if (o != null)
                {
                    var list = NetTypes.GetNamespaces(o.Assemblies.ToArray());
                    foreach (string i in list)
                        result.Add(new NetNamespace(i, true));
                }
                return result;
            }

            protected override IList<INetNamespace> GetNamespaces()
            {
                return GetNamespacesInternal();
            }

            protected override IList<INetNamespace> GetNamespaces(ISyntaxNode node, bool system, bool all)
            {
                return GetNamespacesInternal();
            }
        }

        /// <summary>
        /// Interal parser class.
        /// </summary>
        protected class VbHtmlParser : VbParser
        {
            /// <summary>
            /// 12 moves this parser's styles past the twelve markup styles that InitStyles
            /// registers first.
            /// </summary>
            private const int StyleOffset = 12;
            private const int StateHtmlComment = 6;
            /// <summary>
            /// The owner is read for its CompletionRepository and TechnologyEnvironment, and its
            /// State is written when an "&lt;#--" comment opens or closes.
            /// </summary>
            protected HtmlTemplateParser owner;
            protected LexerProc lexHtmlCommentProc, lexHtmlCommentEndProc, lexCommentEndProc;

            public VbHtmlParser(HtmlTemplateParser owner)
            {
                this.owner = owner;
                // A separate StringList holds only the block text copied in by ParseTemplateBody
                // or GetParserText.
                Strings = new StringList();
            }

            public override void Reset()
            {
                base.Reset();
                // After a reset the lexer starts in VbOffset, the first VB state, because the text
                // it holds is block code.
                State = VbOffset;
            }

            /// <summary>
            /// Creates repository for code completion.
            /// </summary>
            public override ICodeCompletionRepository CreateRepository()
            {
                // The VbRepositoryEx receives the owner's repository for fallback lookups. Default
                // assemblies and items are registered only when the CodeCompletion option is set.
                var result = new VbRepositoryEx(owner.CompletionRepository,
                    CaseSensitive, SyntaxTree);
                if ((Options & SyntaxOptions.CodeCompletion) != 0)
                {
                    result.RegisterDefaultAssemblies(owner.TechnologyEnvironment);
                    RegisterDefaultItems(result);
                }
                return result;
            }

            /// <summary>
            /// Registers reflection repository with default items.
            /// </summary>
            public override void RegisterDefaultItems(IReflectionRepository repository)
            {
                RegisterDefaultTypes(repository);
                RegisterDefaultSnippets(repository);
            }

            /// <summary>
            /// Registers reflection repository with default types.
            /// </summary>
            public override void RegisterDefaultTypes(IReflectionRepository repository)
            {
                // Maps VB type names to CLR types, for example Integer to Int32, Long to Int64 and
                // Date to DateTime, plus "__enum" to Enum, then adds the global modules.
                repository.RegisterType("Boolean", typeof(Boolean));
                repository.RegisterType("Byte", typeof(Byte));
                repository.RegisterType("Char", typeof(Char));
                repository.RegisterType("Date", typeof(DateTime));
                repository.RegisterType("Decimal", typeof(Decimal));
                repository.RegisterType("Double", typeof(Double));
                repository.RegisterType("Single", typeof(Single));
                repository.RegisterType("Integer", typeof(Int32));
                repository.RegisterType("Long", typeof(Int64));
                repository.RegisterType("Object", typeof(Object));
                repository.RegisterType("Short", typeof(Int16));
                repository.RegisterType("String", typeof(String));
                repository.RegisterType("__enum", typeof(Enum));
                InitGlobalModules(repository);
            }

            /// <summary>
            /// Registers reflection repository with default snippets.
            /// </summary>
            public override void RegisterDefaultSnippets(IReflectionRepository repository)
            {
                // The first eleven names, all numeric type names, are registered with false;
                // everything after the "All snippets" comment is registered with true.
                repository.RegisterSnippet("Int16", false);
                repository.RegisterSnippet("Int32", false);
                repository.RegisterSnippet("Int64", false);
                repository.RegisterSnippet("SByte", false);
                repository.RegisterSnippet("Single", false);
                repository.RegisterSnippet("UInt16", false);
                repository.RegisterSnippet("UInt32", false);
                repository.RegisterSnippet("UInt64", false);
                repository.RegisterSnippet("UInteger", false);
                repository.RegisterSnippet("ULong", false);
                repository.RegisterSnippet("UShort", false);

                //All snippets
                repository.RegisterSnippet("#Const", true);
                repository.RegisterSnippet("#Else", true);
                repository.RegisterSnippet("#ElseIf", true);
                repository.RegisterSnippet("#End If", true);
                repository.RegisterSnippet("#End Region", true);
                repository.RegisterSnippet("#If", true);
                repository.RegisterSnippet("#Region", true);
                repository.RegisterSnippet("AddHandler", true);
                repository.RegisterSnippet("AddressOf", true);
                repository.RegisterSnippet("Alias", true);
                repository.RegisterSnippet("And", true);
                repository.RegisterSnippet("AndAlso", true);
                repository.RegisterSnippet("As", true);
                repository.RegisterSnippet("ByRef", true);
                repository.RegisterSnippet("ByVal", true);
                repository.RegisterSnippet("Class", true);
                repository.RegisterSnippet("Const", true);
                repository.RegisterSnippet("Declare", true);
                repository.RegisterSnippet("Default", true);
                repository.RegisterSnippet("Delegate", true);
                repository.RegisterSnippet("Dim", true);
                repository.RegisterSnippet("End", true);
                repository.RegisterSnippet("End AddHandler", true);
                repository.RegisterSnippet("End Class", true);
                repository.RegisterSnippet("End Enum", true);
                repository.RegisterSnippet("End Event", true);
                repository.RegisterSnippet("End Function", true);
                repository.RegisterSnippet("End Get", true);
                repository.RegisterSnippet("End Interface", true);
                repository.RegisterSnippet("End Module", true);
                repository.RegisterSnippet("End Namespace", true);
                repository.RegisterSnippet("End Operator", true);
                repository.RegisterSnippet("End Property", true);
                repository.RegisterSnippet("End RaiseEvent", true);
                repository.RegisterSnippet("End RemoveHandler", true);
                repository.RegisterSnippet("End Set", true);
                repository.RegisterSnippet("End Structure", true);
                repository.RegisterSnippet("End Sub", true);
                repository.RegisterSnippet("Enum", true);
                repository.RegisterSnippet("Event", true);
                repository.RegisterSnippet("Friend", true);
                repository.RegisterSnippet("Function", true);
                repository.RegisterSnippet("Get", true);
                repository.RegisterSnippet("GetType", true);
                repository.RegisterSnippet("Handles", true);
                repository.RegisterSnippet("Implements", true);
                repository.RegisterSnippet("Imports", true);
                repository.RegisterSnippet("In", true);
                repository.RegisterSnippet("Inherits", true);
                repository.RegisterSnippet("Interface", true);
                repository.RegisterSnippet("Is", true);
                repository.RegisterSnippet("IsNot", true);
                repository.RegisterSnippet("Let", true);
                repository.RegisterSnippet("Lib", true);
                repository.RegisterSnippet("Like", true);
                repository.RegisterSnippet("Mid", true);
                repository.RegisterSnippet("Mod", true);
                repository.RegisterSnippet("Module", true);
                repository.RegisterSnippet("MustInherit", true);
                repository.RegisterSnippet("MustOverride", true);
                repository.RegisterSnippet("Namespace", true);
                repository.RegisterSnippet("New", true);
                repository.RegisterSnippet("Not", true);
                repository.RegisterSnippet("Nothing", true);
                repository.RegisterSnippet("NotInheritable", true);
                repository.RegisterSnippet("NotOverridable", true);
                repository.RegisterSnippet("On", true);
                repository.RegisterSnippet("Of", true);
                repository.RegisterSnippet("Operator", true);
                repository.RegisterSnippet("Option", true);
                repository.RegisterSnippet("Optional", true);
                repository.RegisterSnippet("Or", true);
                repository.RegisterSnippet("OrElse", true);
                repository.RegisterSnippet("Overrides", true);
                repository.RegisterSnippet("Overridable", true);
                repository.RegisterSnippet("ParamArray", true);
                repository.RegisterSnippet("Partial", true);
                repository.RegisterSnippet("Private", true);
                repository.RegisterSnippet("Property", true);
                repository.RegisterSnippet("Protected", true);
                repository.RegisterSnippet("Protected Friend", true);
                repository.RegisterSnippet("Public", true);
                repository.RegisterSnippet("RaiseEvent", true);
                repository.RegisterSnippet("ReadOnly", true);
                repository.RegisterSnippet("RemoveHandler", true);
                repository.RegisterSnippet("Select", true);
                repository.RegisterSnippet("Set", true);
                repository.RegisterSnippet("Shadows", true);
                repository.RegisterSnippet("Shared", true);
                repository.RegisterSnippet("Static", true);
                repository.RegisterSnippet("Structure", true);
                repository.RegisterSnippet("Sub", true);
                repository.RegisterSnippet("TypeOf", true);
                repository.RegisterSnippet("With", true);
                repository.RegisterSnippet("WithEvents", true);
                repository.RegisterSnippet("WriteOnly", true);
                repository.RegisterSnippet("Xor", true);
            }

            /// <summary>
            /// Processes parsing token command.
            /// </summary>
            public void DoParseToken(string source, LexerProc proc,
                ref int pos, ref int token, ref int currentPos,
                ref int tokenPos, ref int style, ref int state)
            {
                // The nested lexer procs read this parser's own source field, so the owner's
                // current line is assigned before each token. The position variables belong to the
                // owner and are passed by reference.
                this.source = source;
                ParseToken(proc, ref pos, ref token, ref currentPos,
                    ref tokenPos, ref style, ref state);
            }

            /// <summary>
            /// Gets lexer state object using the provided state.
            /// </summary>
            public SyntaxParser.LexerState GetState(int state)
            {
                // Exposes the protected GetLexerState so the owner's GetLexerState override can
                // reach it.
                return GetLexerState(state);
            }

            public override bool ReparseBlock(ref Point position, string text,
                out ISyntaxNode node, CodeCompletionType completionType)
            {
                return base.ReparseBlock(ref position, text, out node,
                    completionType);
            }

            protected override int GetLexerStyle(int token)
            {
                // Tokens 21 to 23 get style 20 (12 + 8). Any other token keeps its base style
                // moved 12 into the VB group, so base style 2 becomes 14.
                if (token >= 21 && token <= 23)
                    return StyleOffset + 8;
                return StyleOffset + base.GetLexerStyle(token);
            }

            ///<inheritdoc/>
            protected override void InitLexer()
            {
                // Adds lexer procs for state VbOffset, the state that Reset and
                // DefineTemplateLanguage put this lexer in. It also adds a proc for state 16,
                // which equals VbOffset plus StateHtmlComment.
                base.InitLexer();
                lexHtmlCommentProc = LexHtmlComment;
                lexHtmlCommentEndProc = LexHtmlCommentEnd;
                RegisterLexerProc(VbOffset, lexWhitespaceProc);
                RegisterLexerProc(VbOffset, '!', (char)255, lexSymbolProc);
                RegisterLexerProc(VbOffset, 'a', 'z', lexIdentifierProc);
                RegisterLexerProc(VbOffset, 'A', 'Z', lexIdentifierProc);
                RegisterLexerProc(VbOffset, '_', lexIdentifierProc);
                RegisterLexerProc(VbOffset, '[', lexIdentifierProc);
                RegisterLexerProc(VbOffset, '0', '9', lexNumberProc);
                RegisterLexerProc(VbOffset, new char[] { '.', '&' }, lexNumberProc);
                RegisterLexerProc(VbOffset, new char[] { '+', '-' }, lexSymbolProc);
                RegisterLexerProc(VbOffset, '"', lexStringProc);
                // Inside code, '<' may open an "<#--" comment; LexHtmlComment returns LexOther
                // when it does not.
                RegisterLexerProc(VbOffset, '<', lexHtmlCommentProc);
                RegisterLexerProc(16, lexHtmlCommentEndProc);
                RegisterLexerProc(VbOffset, new char[] { '\'', 'r', 'R' }, lexCommentProc);
                RegisterLexerProc(VbOffset, '#', lexDefineProc);
                RegisterLexerProc(VbOffset, '#', lexSymbolProc);
            }

            /// <summary>
            /// Consumes the '&lt;'. A comment opens only when "#--" follows and at least one more
            /// character is on the line. In "&lt;#--x" the test 5 &gt; 4 holds, while a line ending
            /// in "&lt;#--" fails it and yields LexOther. Both this parser's State and the owner's
            /// are set, so both lexers agree on the state for the next token.
            /// </summary>
            protected virtual int LexHtmlComment()
            {
                currentPos++;
                if (source.Length > currentPos + 3 &&
                    source[currentPos] == '#' &&
                    source[currentPos + 1] == '-' &&
                    source[currentPos + 2] == '-')
                {
                    currentPos += 3;
                    State = LexStateCommentsEnd;
                    owner.State = LexStateCommentsEnd;
                    return LexHtmlCntrlComment;
                }
                else
                    return LexOther;
            }

            /// <summary>
            /// Same scan as the owner's LexCommentEnd, but it returns LexHtmlCntrlCommentEnd for
            /// comment text and LexEndOfLines for the terminator. After the terminator, both this
            /// parser and the owner go back to VbOffset.
            /// </summary>
            protected virtual int LexHtmlCommentEnd()
            {
                int lexStyle = LexHtmlCntrlCommentEnd;
                int l = source.Length;
                char c = source[currentPos];
                int oldPos = currentPos;
                if (currentPos < l)
                {
                    while (currentPos < l)
                    {
                        if (currentPos < (l - 3) && source[currentPos] == '-'
                            && source[currentPos + 1] == '-'
                            && source[currentPos + 2] == '#'
                            && source[currentPos + 3] == '>')
                        {
                            if (oldPos != currentPos)
                                return LexHtmlCntrlCommentEnd;
                            currentPos += 4;
                            lexStyle = LexEndOfLines;
                            State = VbOffset;
                            owner.State = VbOffset;
                            break;
                        }
                        currentPos++;
                    }
                }
                else
                    currentPos++;
                return lexStyle;
            }
        }

        /// <summary>
        /// Interal parser class.
        /// </summary>
        protected class CsHtmlParser : CsParser
        {
            /// <summary>
            /// 24 is the number of markup and VB styles that InitStyles registers before the C#
            /// group.
            /// </summary>
            private const int StyleOffset = 24;
            /// <summary>
            /// Added to CsOffset, StateDefine and StateHtmlComment give 25 and 26, the state
            /// numbers InitLexer registers procs for.
            /// </summary>
            private const int StateDefine = 5;
            private const int StateHtmlComment = 6;
            protected HtmlTemplateParser owner;
            protected LexerProc lexHtmlCommentProc, lexHtmlCommentEndProc;

            public CsHtmlParser(HtmlTemplateParser owner)
            {
                this.owner = owner;
                Strings = new StringList();
            }

            public override void Reset()
            {
                base.Reset();
                // After a reset the lexer starts in CsOffset, the first C# state.
                State = CsOffset;
            }

            /// <summary>
            /// Processes parsing token command.
            /// </summary>
            public void DoParseToken(string source, LexerProc proc,
                ref int pos, ref int token, ref int currentPos,
                ref int tokenPos, ref int style, ref int state)
            {
                // Same role as VbHtmlParser.DoParseToken: the owner's line becomes this parser's
                // source before the token is lexed with the owner's position variables.
                this.source = source;
                ParseToken(proc, ref pos, ref token, ref currentPos,
                    ref tokenPos, ref style, ref state);
            }

            /// <summary>
            /// Gets lexer state object using the provided state.
            /// </summary>
            public SyntaxParser.LexerState GetState(int state)
            {
                return GetLexerState(state);
            }

            public override bool ReparseBlock(ref Point position, string text,
                out ISyntaxNode node, CodeCompletionType completionType)
            {
                return base.ReparseBlock(ref position, text, out node,
                    completionType);
            }

            protected override int GetLexerStyle(int token)
            {
                // With StyleOffset 24, tokens 21 to 23 get style 32, and base style 2 becomes 26.
                if (token >= 21 && token <= 23)
                    return StyleOffset + 8;
                return StyleOffset + base.GetLexerStyle(token);
            }

            ///<inheritdoc/>
            protected override void InitLexer()
            {
                // Registers procs for CsOffset and for states 23, 25 and 26. State 25 repeats the
                // whitespace, symbol, number and sign procs but uses the define-specific
                // identifier and string procs. '@', '"' and '\'' all start strings through
                // lexStringProc.
                base.InitLexer();
                lexHtmlCommentProc = LexHtmlComment;
                lexHtmlCommentEndProc = LexHtmlCommentEnd;
                RegisterLexerProc(CsOffset, lexWhitespaceProc);
                RegisterLexerProc(CsOffset, '!', (char)255, lexSymbolProc);
                RegisterLexerProc(CsOffset, 'a', 'z', lexIdentifierProc);
                RegisterLexerProc(CsOffset, 'A', 'Z', lexIdentifierProc);
                RegisterLexerProc(CsOffset, '_', lexIdentifierProc);
                RegisterLexerProc(CsOffset, '0', '9', lexNumberProc);
                RegisterLexerProc(CsOffset, new char[] { '+', '-' }, lexSymbolProc);
                RegisterLexerProc(CsOffset, new char[] { '@', '"', '\'' }, lexStringProc);
                RegisterLexerProc(CsOffset, '<', lexHtmlCommentProc);
                RegisterLexerProc(CsOffset, '/', lexCommentProc);
                RegisterLexerProc(CsOffset, '#', lexDefineProc);
                RegisterLexerProc(25, lexStringEndProc);
                RegisterLexerProc(23, lexCommentEndProc);
                RegisterLexerProc(26, lexHtmlCommentEndProc);
                //defines
                RegisterLexerProc(25, lexWhitespaceProc);
                RegisterLexerProc(25, '!', (char)255, lexSymbolProc);
                RegisterLexerProc(25, 'a', 'z', lexDefineIdentifierProc);
                RegisterLexerProc(25, 'A', 'Z', lexDefineIdentifierProc);
                RegisterLexerProc(25, new char[] { '_', '\\' }, lexDefineIdentifierProc);
                RegisterLexerProc(25, '0', '9', lexNumberProc);
                RegisterLexerProc(25, new char[] { '+', '-' }, lexSymbolProc);
                RegisterLexerProc(25, new char[] { '"', '\'' }, lexDefineStringProc);
                RegisterLexerProc(CsOffset, '#', lexSymbolProc);
            }

            protected virtual int LexHtmlComment()
            {
                currentPos++;
                if (source.Length > currentPos + 3 &&
                    source[currentPos] == '#' &&
                    source[currentPos + 1] == '-' &&
                    source[currentPos + 2] == '-')
                {
                    currentPos += 3;
                    // This parser moves into LexStateHtmlCommentsEnd, and the owner's State is set
                    // to the same value so both lexers agree.
                    State = LexStateHtmlCommentsEnd;
                    owner.State = LexStateHtmlCommentsEnd;
                    return LexHtmlCntrlComment;
                }
                else
                    return LexOther;
            }

            /// <summary>
            /// Mirrors the VB version, but after "--#&gt;" it returns both lexers to CsOffset.
            /// </summary>
            protected virtual int LexHtmlCommentEnd()
            {
                int lexStyle = LexHtmlCntrlCommentEnd;
                int l = source.Length;
                char c = source[currentPos];
                int oldPos = currentPos;
                if (currentPos < l)
                {
                    while (currentPos < l)
                    {
                        if (currentPos < (l - 3) && source[currentPos] == '-'
                            && source[currentPos + 1] == '-'
                            && source[currentPos + 2] == '#'
                            && source[currentPos + 3] == '>')
                        {
                            if (oldPos != currentPos)
                                return LexHtmlCntrlCommentEnd;
                            currentPos += 4;
                            lexStyle = LexEndOfLines;
                            State = CsOffset;
                            owner.State = CsOffset;
                            break;
                        }
                        currentPos++;
                    }
                }
                else
                    currentPos++;
                return lexStyle;
            }

            protected override IReflectionRepository InternalCreateRepository()
            {
                // Returns a CsRepositoryEx bound to the owner's repository, so C# lookups can fall
                // back to it.
                return new CsRepositoryEx(owner.CompletionRepository,
                    CaseSensitive, SyntaxTree);
            }
        }
    }
}

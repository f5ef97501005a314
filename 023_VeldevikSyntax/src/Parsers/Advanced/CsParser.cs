using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// The C# parser: colours C# and builds its outline tree (usings, namespaces, types, members,
    /// statement blocks and the declarations completion resolves: fields, variables, parameters,
    /// each with its "DataType"); member completion after '.' reads types from the registered assemblies.
    /// </summary>
    [ToolboxItem(false)]
    [DesignerCategory("Code")]
    public class CsParser : NetSyntaxParser
    {
        private static readonly HashSet<string> Reswords = new HashSet<string>(
            Enum.GetNames(typeof(CsLexerToken)).Where(n => (int)Enum.Parse(typeof(CsLexerToken), n) >= (int)CsLexerToken.Abstract)
                .Select(n => n.TrimEnd('_').ToLowerInvariant()));

        private static readonly string[] Modifiers =
        {
            "public", "private", "protected", "internal", "static", "virtual", "override", "abstract", "sealed", "readonly",
            "const", "new", "extern", "unsafe", "volatile", "async", "partial", "event", "fixed", "required",
        };

        private static readonly Dictionary<string, NetNodeType> Statements = new Dictionary<string, NetNodeType>
        {
            ["if"] = NetNodeType.IfStatement, ["else"] = NetNodeType.ElseStatement, ["while"] = NetNodeType.WhileStatement,
            ["do"] = NetNodeType.DoStatement, ["for"] = NetNodeType.ForStatement, ["foreach"] = NetNodeType.ForEachStatement,
            ["try"] = NetNodeType.TryStatement, ["catch"] = NetNodeType.TryStatement, ["finally"] = NetNodeType.TryStatement,
            ["using"] = NetNodeType.UsingStatement, ["switch"] = NetNodeType.SwitchStatement, ["lock"] = NetNodeType.BlockStatement,
            ["checked"] = NetNodeType.BlockStatement, ["unchecked"] = NetNodeType.BlockStatement, ["unsafe"] = NetNodeType.BlockStatement,
            ["fixed"] = NetNodeType.BlockStatement, ["get"] = NetNodeType.Accessor, ["set"] = NetNodeType.Accessor,
            ["init"] = NetNodeType.Accessor, ["add"] = NetNodeType.Accessor, ["remove"] = NetNodeType.Accessor,
        };

        /// <summary>A token of the statement being read.</summary>
        protected struct Tok
        {
            public int Kind;
            public string Text;
            public Point Start;
            public Point End;

            public bool Is(string text) => Text == text;

            public bool IsName => Kind == (int)CsLexerToken.Identificator || Kind == (int)CsLexerToken.Resword;
        }

        public CsParser()
        {
        }

        /// <inheritdoc />
        public override bool CaseSensitive => true;

        /// <inheritdoc />
        public override string GetSingleLineComment()
        {
            return "//";
        }

        /// <inheritdoc />
        public override bool GetMultiLineComment(out string start, out string end)
        {
            start = "/*";
            end = "*/";
            return true;
        }

        /// <inheritdoc />
        public override void ResetOptions()
        {
            Options = ParserConsts.DefaultCsSyntaxOptions;
        }

        /// <inheritdoc />
        public override void ResetCodeCompletionChars()
        {
            CodeCompletionChars = ParserConsts.DefaultCsCodeCompletionChars.ToCharArray();
        }

        /// <summary>
        /// Creates the repository and, when completion is on, registers the default assemblies and types.
        /// </summary>
        public override ICodeCompletionRepository CreateRepository()
        {
            IReflectionRepository repository = InternalCreateRepository();
            if ((Options & SyntaxOptions.CodeCompletion) != 0)
            {
                repository.RegisterDefaultAssemblies(TechnologyEnvironment);
                RegisterDefaultItems(repository);
            }

            return repository;
        }

        /// <summary>
        /// Registers the C# type keywords and the keyword snippets.
        /// </summary>
        public virtual void RegisterDefaultItems(IReflectionRepository repository)
        {
            var types = new Dictionary<string, Type>
            {
                ["bool"] = typeof(bool), ["byte"] = typeof(byte), ["sbyte"] = typeof(sbyte), ["char"] = typeof(char),
                ["decimal"] = typeof(decimal), ["double"] = typeof(double), ["float"] = typeof(float), ["int"] = typeof(int),
                ["uint"] = typeof(uint), ["long"] = typeof(long), ["ulong"] = typeof(ulong), ["short"] = typeof(short),
                ["ushort"] = typeof(ushort), ["object"] = typeof(object), ["string"] = typeof(string),
            };
            foreach (var pair in types)
                repository.RegisterType(pair.Key, pair.Value);
            foreach (string word in Reswords)
                repository.RegisterSnippet(word, true);
        }

        /// <summary>
        /// Creates the repository (without registrations).
        /// </summary>
        protected virtual IReflectionRepository InternalCreateRepository()
        {
            return new CsRepository(CaseSensitive, SyntaxTree);
        }

        /// <inheritdoc />
        protected override IListMembers CreateListMembers()
        {
            return new CsListMembers();
        }

        /// <inheritdoc />
        protected override IParameterInfo CreateParameterInfo()
        {
            return new CsParameterInfo();
        }

        /// <inheritdoc />
        protected override bool IsResword(string word)
        {
            return Reswords.Contains(word);
        }

        /// <inheritdoc />
        protected override void InitLexer()
        {
            base.InitLexer();
            RegisterLexerProc(0, lexWhitespaceProc);
            RegisterLexerProc(0, '!', (char)255, lexSymbolProc);
            RegisterLexerProc(0, 'a', 'z', lexIdentifierProc);
            RegisterLexerProc(0, 'A', 'Z', lexIdentifierProc);
            RegisterLexerProc(0, '_', lexIdentifierProc);
            RegisterLexerProc(0, '0', '9', lexNumberProc);
            RegisterLexerProc(0, '.', lexNumberProc);
            RegisterLexerProc(0, new[] { '@', '"', '\'' }, lexStringProc);
            RegisterLexerProc(0, '/', lexCommentProc);
            RegisterLexerProc(0, '#', lexDefineProc);
            RegisterLexerProc(3, lexCommentEndProc);
        }

        /// <summary>
        /// Lexes C# strings: "..." and '...' with escapes, @"..." without them, and @name identifiers.
        /// </summary>
        protected override int LexString()
        {
            if (source[currentPos] != '@')
                return base.LexString();
            if (currentPos + 1 < source.Length && source[currentPos + 1] == '"')
            {
                currentPos += 2;
                return LexStringEnd('"', false);
            }

            currentPos++;
            if (currentPos < source.Length && IsFirstIdentChar(source[currentPos]))
            {
                LexChars(IsIdentChar);
                return (int)CsLexerToken.Identificator;
            }

            return LexOther;
        }

        /// <summary>
        /// Builds the outline tree of <see cref="Lexer.Lexer.Strings"/>.
        /// </summary>
        public override void ReparseText()
        {
            Reset();
            ISyntaxNode root = SyntaxTree.Root;
            root.NodeType = (int)NetNodeType.Unit;
            root.Name = FileName;
            root.Position = Point.Empty;
            Next();
            ParseBlock(root, false);
            root.Range.EndPoint = lastEnd;
            base.ReparseText();
        }

        private Tok current;
        private Point lastEnd;

        /// <summary>
        /// Steps to the next token that is not whitespace or a comment.
        /// </summary>
        private void Next()
        {
            if (!string.IsNullOrEmpty(current.Text))
                lastEnd = current.End;
            do
            {
                NextToken();
            }
            while (!Eof && !IsValidToken(Token));
            current = new Tok { Kind = Token, Text = Eof ? string.Empty : TokenString, Start = TokenPosition, End = CurrentPosition };
        }

        /// <summary>
        /// Reads statements and declarations into <paramref name="parent"/> until the '}' that
        /// closes it (left as the current token) or the end of the text.
        /// </summary>
        protected virtual void ParseBlock(ISyntaxNode parent, bool braced)
        {
            var head = new List<Tok>();
            int depth = 0;
            while (!Eof)
            {
                Tok tok = current;
                if (tok.Is("(") || tok.Is("["))
                    depth++;
                else if ((tok.Is(")") || tok.Is("]")) && depth > 0)
                    depth--;
                if (depth == 0 && tok.Is(";"))
                {
                    head.Add(tok);
                    FinishStatement(parent, head);
                    head.Clear();
                    Next();
                    continue;
                }

                if (depth == 0 && tok.Is("{"))
                {
                    if (IsInitializer(head))
                    {
                        SkipBraces(head);
                        continue;
                    }

                    ISyntaxNode node = OpenBlock(parent, head, tok);
                    head.Clear();
                    Next();
                    ParseBlock(node, true);
                    if (!Eof && current.Is("}"))
                    {
                        node.Range.EndPoint = current.End;
                        node.AddAttribute(new SyntaxAttribute(current.Start, SyntaxConsts.DefinitionScopeEnd, null));
                        Next();
                    }
                    else
                    {
                        node.Range.EndPoint = lastEnd;
                        node.AddAttribute(new SyntaxAttribute(node.Position, SyntaxConsts.DefinitionScopeEndExpected, null));
                        node.AddError(new SyntaxError(node.Position, node.Name, "} " + Veldevik.Common.StringConsts.ErrExpected) { ErrorType = SyntaxErrorType.Error });
                    }

                    continue;
                }

                if (depth == 0 && tok.Is("}"))
                {
                    FinishStatement(parent, head);
                    if (braced)
                        return;
                    parent.AddError(new SyntaxError(tok.Start, "}", "unexpected }") { ErrorType = SyntaxErrorType.Error });
                    head.Clear();
                    Next();
                    continue;
                }

                if (tok.Kind == LexCodeBlockEnd)
                {
                    Next();
                    continue;
                }

                head.Add(tok);
                Next();
            }

            FinishStatement(parent, head);
        }

        /// <summary>
        /// Whether a '{' after the statement read so far opens an initializer (an expression) rather than a block.
        /// </summary>
        private static bool IsInitializer(List<Tok> head)
        {
            if (head.Count == 0 || Statements.ContainsKey(head[0].Text) || head.Any(t => t.Is("class") || t.Is("struct")))
                return false;
            int depth = 0;
            foreach (Tok t in head)
            {
                if (t.Is("(") || t.Is("["))
                    depth++;
                else if (t.Is(")") || t.Is("]"))
                    depth--;
                else if (depth == 0 && (t.Is("=") || t.Is("=>") || t.Is("return") || t.Is("new")))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a balanced { ... } group to the statement being read.
        /// </summary>
        private void SkipBraces(List<Tok> head)
        {
            int depth = 0;
            while (!Eof)
            {
                if (current.Is("{"))
                    depth++;
                else if (current.Is("}"))
                    depth--;
                head.Add(current);
                Next();
                if (depth == 0)
                    return;
            }
        }

        /// <summary>
        /// Makes the node of a block from the tokens before its '{'.
        /// </summary>
        protected virtual ISyntaxNode OpenBlock(ISyntaxNode parent, List<Tok> head, Tok brace)
        {
            Point start = head.Count > 0 ? head[0].Start : brace.Start;
            int first = SkipModifiers(head, 0);
            string keyword = first < head.Count ? head[first].Text : string.Empty;
            ISyntaxNode node;
            int typeIndex = head.FindIndex(t => t.Is("class") || t.Is("struct") || t.Is("interface") || t.Is("enum") || t.Is("record"));
            if (keyword == "namespace")
            {
                node = new SyntaxNode(start, Join(head, first + 1, head.Count), (int)NetNodeType.Namespace);
            }
            else if (typeIndex >= 0)
            {
                string kind = head[typeIndex].Text;
                var nodeType = kind == "struct" ? NetNodeType.Struct : kind == "interface" ? NetNodeType.Interface : kind == "enum" ? NetNodeType.Enum : NetNodeType.Class;
                string name = typeIndex + 1 < head.Count ? head[typeIndex + 1].Text : string.Empty;
                node = new SyntaxNode(start, name, (int)nodeType);
                int colon = head.FindIndex(t => t.Is(":"));
                if (colon >= 0 && colon + 1 < head.Count)
                    node.AddAttribute(new SyntaxAttribute(head[colon + 1].Start, BaseTypeAttribute, Join(head, colon + 1, EndOfTypeName(head, colon + 1))));
            }
            else if (Statements.TryGetValue(keyword, out NetNodeType statement))
            {
                if (keyword == "else" && first + 1 < head.Count && head[first + 1].Is("if"))
                    statement = NetNodeType.ElseIfStatement;
                node = new SyntaxNode(start, keyword, (int)statement);
                // The variables a statement declares in its parentheses.
                int open = head.FindIndex(t => t.Is("("));
                if (open >= 0)
                {
                    var decl = head.Skip(open + 1).TakeWhile(t => !t.Is(";") && !t.Is("in") && !t.Is("=") && !t.Is(")")).ToList();
                    AddDeclaration(node, decl, NetNodeType.Variable, head.Skip(open + 1).SkipWhile(t => !t.Is("=") && !t.Is("in")).Skip(1).TakeWhile(t => !t.Is(";")).ToList(), keyword == "foreach");
                }
            }
            else if (head.Count > 0 && head[head.Count - 1].Is(")") && head.FindIndex(first, t => t.Is("(")) > first)
            {
                int open = head.FindIndex(first, t => t.Is("("));
                string name = head[open - 1].Text;
                bool ctor = open - 1 == first || (parent.NodeType == (int)NetNodeType.Class && name == parent.Name);
                node = new SyntaxNode(start, name, (int)(ctor ? NetNodeType.Constructor : NetNodeType.Method));
                if (!ctor)
                    node.AddAttribute(new SyntaxAttribute(head[first].Start, DataTypeAttribute, Join(head, first, open - 1)));
                AddParameters(node, head, open);
            }
            else if (head.Count - first >= 2 && head[head.Count - 1].IsName && parent.NodeType != (int)NetNodeType.Unit)
            {
                node = new SyntaxNode(start, head[head.Count - 1].Text, (int)NetNodeType.Property);
                node.AddAttribute(new SyntaxAttribute(head[first].Start, DataTypeAttribute, Join(head, first, head.Count - 1)));
            }
            else
            {
                node = new SyntaxNode(start, keyword, (int)NetNodeType.BlockStatement);
            }

            node.AddAttribute(new SyntaxAttribute(brace.Start, SyntaxConsts.DefinitionScope, null));
            parent.AddChild(node);
            return node;
        }

        /// <summary>
        /// Makes the node of a statement ended by ';' (or by the end of its block): usings and
        /// declarations; other statements add nothing.
        /// </summary>
        protected virtual void FinishStatement(ISyntaxNode parent, List<Tok> head)
        {
            if (head.Count > 0 && head[head.Count - 1].Is(";"))
                head = head.GetRange(0, head.Count - 1);
            if (head.Count == 0)
                return;
            if (head[0].Is("using") && head.All(t => t.IsName || t.Is(".") || t.Is("=") || t.Is("static")))
            {
                int from = head.FindIndex(t => t.Is("=")) + 1;
                if (from == 0)
                    from = head.Count > 1 && head[1].Is("static") ? 2 : 1;
                var node = new SyntaxNode(head[0].Start, Join(head, from, head.Count), (int)NetNodeType.Using);
                node.Range.EndPoint = head[head.Count - 1].End;
                parent.AddChild(node);
                return;
            }

            int first = SkipModifiers(head, 0);
            if (first < head.Count && (head[first].Is("return") || head[first].Is("throw") || head[first].Is("yield") || head[first].Is("await")))
                return;
            int eq = head.FindIndex(t => t.Is("="));
            int open = head.FindIndex(first, t => t.Is("("));
            bool member = parent.NodeType == (int)NetNodeType.Class || parent.NodeType == (int)NetNodeType.Struct || parent.NodeType == (int)NetNodeType.Interface;
            if (open > first && (eq < 0 || open < eq) && head[head.Count - 1].Is(")") && member)
            {
                var method = new SyntaxNode(head[0].Start, head[open - 1].Text, (int)NetNodeType.Method);
                method.AddAttribute(new SyntaxAttribute(head[first].Start, DataTypeAttribute, Join(head, first, open - 1)));
                method.Range.EndPoint = head[head.Count - 1].End;
                AddParameters(method, head, open);
                parent.AddChild(method);
                return;
            }

            var kind = member ? (head.Any(t => t.Is("const")) ? NetNodeType.Constant : head.Any(t => t.Is("event")) ? NetNodeType.Event : NetNodeType.Field) : NetNodeType.Variable;
            var decl = head.GetRange(first, (eq < 0 ? head.Count : eq) - first);
            int comma = decl.FindIndex(t => t.Is(","));
            if (comma >= 0 && !decl.Take(comma).Any(t => t.Is("<")))
                decl = decl.GetRange(0, comma);
            AddDeclaration(parent, decl, kind, eq < 0 ? new List<Tok>() : head.GetRange(eq + 1, head.Count - eq - 1), false);
        }

        /// <summary>
        /// Adds the declaration "Type name" (the type may be several tokens: generic, array, qualified) as a node.
        /// </summary>
        private void AddDeclaration(ISyntaxNode parent, List<Tok> decl, NetNodeType kind, List<Tok> initializer, bool elementOf)
        {
            if (decl.Count < 2 || !decl[decl.Count - 1].IsName || decl[decl.Count - 1].Kind == (int)CsLexerToken.Resword)
                return;
            Tok last = decl[decl.Count - 2];
            if (!(last.IsName || last.Is(">") || last.Is("]") || last.Is("?") || last.Is("*")))
                return;
            if (decl.Any(t => t.Is("(") || t.Kind == (int)CsLexerToken.Number || t.Kind == (int)CsLexerToken.String))
                return;
            // The type is the run of names, dots, generic arguments and array brackets before the name.
            int from = decl.Count - 2;
            for (int depth = 0; from > 0; from--)
            {
                Tok t = decl[from - 1];
                depth += t.Is(">") ? 1 : t.Is("<") ? -1 : 0;
                bool part = depth > 0 || t.Is("<") || t.Is(".") || t.Is("[") || t.Is("]") || t.Is("?") ||
                    t.IsName && !decl[from].IsName;
                if (!part)
                    break;
            }

            var node = new SyntaxNode(decl[from].Start, decl[decl.Count - 1].Text, (int)kind);
            node.Range.EndPoint = initializer.Count > 0 ? initializer[initializer.Count - 1].End : decl[decl.Count - 1].End;
            string type = Join(decl, from, decl.Count - 1);
            node.AddAttribute(new SyntaxAttribute(decl[from].Start, DataTypeAttribute, type));
            if (initializer.Count > 0)
            {
                // "foreach (var x in items)": the initializer is the collection, x is its element.
                string text = Join(initializer, 0, initializer.Count).TrimEnd(')');
                node.AddAttribute(new SyntaxAttribute(initializer[0].Start, InitializerAttribute, elementOf ? text + "[]" : text));
            }

            parent.AddChild(node);
        }

        /// <summary>
        /// Adds the parameters in the parentheses that open at <paramref name="open"/>.
        /// </summary>
        private void AddParameters(ISyntaxNode node, List<Tok> head, int open)
        {
            var param = new List<Tok>();
            int depth = 0;
            for (int i = open + 1; i < head.Count; i++)
            {
                Tok t = head[i];
                if (t.Is("(") || t.Is("<") || t.Is("["))
                    depth++;
                else if (t.Is(")") && depth == 0 || t.Is(",") && depth == 0)
                {
                    int eq = param.FindIndex(p => p.Is("="));
                    var decl = (eq >= 0 ? param.Take(eq) : param).Where(p => !p.Is("this") && !p.Is("ref") && !p.Is("out") && !p.Is("in") && !p.Is("params")).ToList();
                    AddDeclaration(node, decl, NetNodeType.Parameter, new List<Tok>(), false);
                    param.Clear();
                    if (t.Is(")"))
                        return;
                    continue;
                }
                else if (t.Is(")") || t.Is(">") || t.Is("]"))
                    depth--;
                param.Add(t);
            }
        }

        private static int SkipModifiers(List<Tok> head, int i)
        {
            while (i < head.Count)
            {
                if (head[i].Is("["))
                {
                    int depth = 0;
                    do
                    {
                        if (head[i].Is("["))
                            depth++;
                        else if (head[i].Is("]"))
                            depth--;
                        i++;
                    }
                    while (i < head.Count && depth > 0);
                    continue;
                }

                if (Array.IndexOf(Modifiers, head[i].Text) < 0)
                    break;
                i++;
            }

            return i;
        }

        private static int EndOfTypeName(List<Tok> head, int i)
        {
            int depth = 0;
            for (; i < head.Count; i++)
            {
                if (head[i].Is("<"))
                    depth++;
                else if (head[i].Is(">"))
                    depth--;
                else if (depth == 0 && (head[i].Is(",") || head[i].Is("where")))
                    break;
            }

            return i;
        }

        /// <summary>
        /// Joins the tokens' texts, with a space only between two names ("static int", "System.Text").
        /// </summary>
        protected static string Join(List<Tok> tokens, int from, int to)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = Math.Max(0, from); i < Math.Min(to, tokens.Count); i++)
            {
                if (sb.Length > 0 && tokens[i].IsName && tokens[i - 1].IsName)
                    sb.Append(' ');
                sb.Append(tokens[i].Text);
            }

            return sb.ToString();
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// The Visual Basic lexer (keywords, ' and REM comments, "" escapes in strings, &amp;H numbers)
    /// and outline tree (blocks from their opening statement to End X / Next / Loop / Wend, and the
    /// Dim, field and parameter declarations "name As Type" completion resolves).
    /// </summary>
    public partial class VbParser
    {
        private static readonly string[] VbModifiers =
        {
            "Public", "Private", "Protected", "Friend", "Shared", "Overrides", "Overridable", "MustOverride", "NotOverridable",
            "Overloads", "Shadows", "ReadOnly", "WriteOnly", "Partial", "MustInherit", "NotInheritable", "Static", "Default",
            "WithEvents", "Async", "Iterator", "Const",
        };

        private static readonly Dictionary<string, NetNodeType> Blocks = new Dictionary<string, NetNodeType>(StringComparer.OrdinalIgnoreCase)
        {
            ["Namespace"] = NetNodeType.Namespace, ["Class"] = NetNodeType.Class, ["Module"] = NetNodeType.Module,
            ["Structure"] = NetNodeType.Struct, ["Interface"] = NetNodeType.Interface, ["Enum"] = NetNodeType.Enum,
            ["Sub"] = NetNodeType.Method, ["Function"] = NetNodeType.Method, ["Property"] = NetNodeType.Property,
            ["Get"] = NetNodeType.Accessor, ["Set"] = NetNodeType.Accessor, ["If"] = NetNodeType.IfStatement,
            ["For"] = NetNodeType.ForStatement, ["While"] = NetNodeType.WhileStatement, ["Do"] = NetNodeType.DoStatement,
            ["Select"] = NetNodeType.SelectStatement, ["With"] = NetNodeType.WithStatement, ["Try"] = NetNodeType.TryStatement,
            ["Using"] = NetNodeType.UsingStatement, ["SyncLock"] = NetNodeType.BlockStatement,
        };

        /// <inheritdoc />
        public override string GetSingleLineComment()
        {
            return "'";
        }

        /// <inheritdoc />
        public override void ResetOptions()
        {
            Options = ParserConsts.DefaultVbSyntaxOptions;
        }

        /// <inheritdoc />
        public override void ResetCodeCompletionChars()
        {
            CodeCompletionChars = ParserConsts.DefaultVbCodeCompletionChars.ToCharArray();
        }

        /// <inheritdoc />
        protected override bool IsResword(string word)
        {
            return reswords[word.ToLowerInvariant()] != null;
        }

        /// <inheritdoc />
        protected override void InitLexer()
        {
            base.InitLexer();
            reswords = new Hashtable();
            foreach (VbLexerToken token in Enum.GetValues(typeof(VbLexerToken)))
            {
                if (token >= VbLexerToken.AddHandler)
                    reswords[token.ToString().TrimEnd('_').ToLowerInvariant()] = token;
            }

            // "endif" is written "End If".
            reswords["endif"] = VbLexerToken.EndIf;
            RegisterLexerProc(0, lexWhitespaceProc);
            RegisterLexerProc(0, '!', (char)255, lexSymbolProc);
            RegisterLexerProc(0, 'a', 'z', lexIdentifierProc);
            RegisterLexerProc(0, 'A', 'Z', lexIdentifierProc);
            RegisterLexerProc(0, new[] { '_', '[' }, lexIdentifierProc);
            RegisterLexerProc(0, '0', '9', lexNumberProc);
            RegisterLexerProc(0, new[] { '.', '&' }, lexNumberProc);
            RegisterLexerProc(0, '"', lexStringProc);
            RegisterLexerProc(0, new[] { '\'', 'r', 'R' }, lexCommentProc);
            RegisterLexerProc(0, '#', lexDefineProc);
        }

        /// <summary>
        /// Lexes an identifier, a keyword or a [bracketed] name.
        /// </summary>
        protected override int LexIdentifier()
        {
            if (source[currentPos] != '[')
                return base.LexIdentifier();
            int end = source.IndexOf(']', currentPos);
            currentPos = end < 0 ? source.Length : end + 1;
            return (int)VbLexerToken.Identificator;
        }

        /// <summary>
        /// Lexes a comment: ' or REM to the end of the line; other words starting with r are identifiers.
        /// </summary>
        protected override int LexComment()
        {
            char ch = source[currentPos];
            bool rem = (ch == 'r' || ch == 'R') && string.Compare(source, currentPos, "rem", 0, 3, StringComparison.OrdinalIgnoreCase) == 0 &&
                (currentPos + 3 >= source.Length || char.IsWhiteSpace(source[currentPos + 3]));
            if (ch != '\'' && !rem)
                return LexIdentifier();
            currentPos = source.Length;
            return (int)VbLexerToken.Comment;
        }

        /// <summary>
        /// Lexes a string: "" inside it is a quote.
        /// </summary>
        protected override int LexString()
        {
            currentPos++;
            while (currentPos < source.Length)
            {
                if (source[currentPos++] == '"')
                {
                    if (currentPos < source.Length && source[currentPos] == '"')
                        currentPos++;
                    else
                        break;
                }
            }

            return (int)VbLexerToken.String;
        }

        /// <summary>
        /// Lexes a number, with the &amp;H, &amp;O and &amp;B prefixes; a lone '&amp;' is the concatenation operator.
        /// </summary>
        protected override int LexNumber()
        {
            if (source[currentPos] == '&')
            {
                char next = currentPos + 1 < source.Length ? char.ToUpperInvariant(source[currentPos + 1]) : '\0';
                if (next != 'H' && next != 'O' && next != 'B')
                    return LexSymbol();
                currentPos += 2;
                LexChars(char.IsLetterOrDigit);
                return (int)VbLexerToken.Number;
            }

            return base.LexNumber();
        }

        /// <summary>
        /// Builds the outline tree, one logical line (statement) at a time.
        /// </summary>
        public override void ReparseText()
        {
            Reset();
            ISyntaxNode root = SyntaxTree.Root;
            root.NodeType = (int)NetNodeType.Unit;
            root.Name = FileName;
            root.Position = Point.Empty;
            var line = new List<KeyValuePair<string, Point>>();
            Point end = Point.Empty;
            int row = -1;
            NextToken();
            while (true)
            {
                bool valid = !Eof && IsValidToken(Token);
                // A line continued with " _" goes on in the next.
                bool continued = line.Count > 0 && line[line.Count - 1].Key == "_";
                if (Eof || (valid && LineIndex != row && !continued))
                {
                    if (line.Count > 0)
                        ParseStatement(line, end);
                    line.Clear();
                    if (Eof)
                        break;
                }

                if (valid)
                {
                    if (continued)
                        line.RemoveAt(line.Count - 1);
                    line.Add(new KeyValuePair<string, Point>(TokenString, TokenPosition));
                    row = LineIndex;
                    end = CurrentPosition;
                }

                NextToken();
            }

            while (SyntaxTree.Current != root)
            {
                ISyntaxNode open = SyntaxTree.Pop();
                open.Range.EndPoint = end;
                open.AddAttribute(new SyntaxAttribute(open.Position, SyntaxConsts.DefinitionScopeEndExpected, null));
                open.AddError(new SyntaxError(open.Position, open.Name, "End " + open.Name + " " + Veldevik.Common.StringConsts.ErrExpected) { ErrorType = SyntaxErrorType.Error });
            }

            root.Range.EndPoint = end;
            base.ReparseText();
        }

        private void ParseStatement(List<KeyValuePair<string, Point>> line, Point end)
        {
            var words = line.Select(t => t.Key).ToList();
            int first = 0;
            while (first < words.Count && VbModifiers.Contains(words[first], StringComparer.OrdinalIgnoreCase))
                first++;
            if (first >= words.Count)
                first = 0;
            string word = words[first];
            ISyntaxNode current = SyntaxTree.Current;
            if (Is(word, "End") && words.Count > first + 1 || Is(word, "Next") || Is(word, "Loop") || Is(word, "Wend"))
            {
                string kind = Is(word, "End") ? words[first + 1] : Is(word, "Next") ? "For" : Is(word, "Loop") ? "Do" : "While";
                for (ISyntaxNode open = current; open != SyntaxTree.Root; open = open.Parent)
                {
                    if (Is(open.GetAttrValue("Block"), kind))
                    {
                        while (SyntaxTree.Current != open)
                            SyntaxTree.Pop().Range.EndPoint = line[0].Value;
                        SyntaxTree.Pop();
                        open.Range.EndPoint = end;
                        open.AddAttribute(new SyntaxAttribute(line[0].Value, SyntaxConsts.DefinitionScopeEnd, null));
                        break;
                    }
                }

                return;
            }

            if (Is(word, "Imports") && words.Count > 1)
            {
                var node = new SyntaxNode(line[0].Value, string.Concat(words.Skip(1)), (int)NetNodeType.Using);
                node.Range.EndPoint = end;
                current.AddChild(node);
                return;
            }

            if (Is(word, "Dim") || first > 0 && !Blocks.ContainsKey(word) && words.Count > first + 2 && Is(words[first + 1], "As"))
            {
                int name = Is(word, "Dim") ? first + 1 : first;
                bool member = current.NodeType == (int)NetNodeType.Class || current.NodeType == (int)NetNodeType.Module || current.NodeType == (int)NetNodeType.Struct;
                AddDeclaration(current, line, name, member ? NetNodeType.Field : NetNodeType.Variable, end);
                return;
            }

            bool ifThen = Is(word, "If") && !Is(words[words.Count - 1], "Then");
            bool declareOnly = words.Take(first).Any(w => Is(w, "MustOverride")) || current.NodeType == (int)NetNodeType.Interface || Is(word, "Declare");
            bool blockWord = Is(word, "Do") || Is(word, "Try") || Is(word, "With") || Is(word, "Get") || Is(word, "Set") || words.Count > first + 1;
            if (!Blocks.TryGetValue(word, out NetNodeType type) || ifThen || !blockWord ||
                declareOnly && (type == NetNodeType.Method || type == NetNodeType.Property) || type == NetNodeType.Property && !HasAccessors(line[0].Value.Y))
                return;
            if (type == NetNodeType.ForStatement && words.Count > first + 1 && Is(words[first + 1], "Each"))
                type = NetNodeType.ForEachStatement;
            string nodeName = type == NetNodeType.Method || type == NetNodeType.Property || type < NetNodeType.Method
                ? (words.Count > first + 1 ? words[first + 1] : word) : word;
            var block = new SyntaxNode(line[0].Value, nodeName, (int)type);
            block.AddAttribute(new SyntaxAttribute(line[first].Value, "Block", word));
            int asIndex = words.FindLastIndex(w => Is(w, "As"));
            if ((type == NetNodeType.Method || type == NetNodeType.Property) && asIndex > words.LastIndexOf(")"))
                block.AddAttribute(new SyntaxAttribute(line[asIndex].Value, DataTypeAttribute, string.Concat(words.Skip(asIndex + 1))));
            if (type == NetNodeType.Class && words.Count > first + 3 && Is(words[first + 2], "Inherits"))
                block.AddAttribute(new SyntaxAttribute(line[first + 3].Value, BaseTypeAttribute, words[first + 3]));
            int open2 = words.IndexOf("(");
            if (open2 > 0 && (type == NetNodeType.Method || type == NetNodeType.Property))
            {
                for (int i = open2 + 1; i < words.Count; i++)
                {
                    int stop = words.FindIndex(i, w => w == "," || w == ")");
                    if (stop < 0)
                        break;
                    int name = i;
                    while (name < stop && (Is(words[name], "ByVal") || Is(words[name], "ByRef") || Is(words[name], "Optional") || Is(words[name], "ParamArray")))
                        name++;
                    if (name + 2 < stop + 1 && name + 1 < stop && Is(words[name + 1], "As"))
                        AddDeclaration(block, line.GetRange(0, stop), name, NetNodeType.Parameter, line[stop].Value);
                    i = stop;
                    if (words[stop] == ")")
                        break;
                }
            }

            if (type == NetNodeType.ForStatement || type == NetNodeType.ForEachStatement)
            {
                int name = type == NetNodeType.ForEachStatement ? first + 2 : first + 1;
                if (name + 2 < words.Count && Is(words[name + 1], "As"))
                    AddDeclaration(block, line, name, NetNodeType.Variable, end);
            }

            block.AddAttribute(new SyntaxAttribute(line[0].Value, SyntaxConsts.DefinitionScope, null));
            current.AddChild(block);
            SyntaxTree.Push(block);
        }

        /// <summary>
        /// Adds "name As Type [= value]" starting at <paramref name="name"/> as a declaration node.
        /// </summary>
        private void AddDeclaration(ISyntaxNode parent, List<KeyValuePair<string, Point>> line, int name, NetNodeType kind, Point end)
        {
            if (name + 2 >= line.Count || !Is(line[name + 1].Key, "As"))
                return;
            int eq = line.FindIndex(name, t => t.Key == "=" || t.Key == ",");
            int typeEnd = eq < 0 ? line.Count : eq;
            int from = Is(line[name + 2].Key, "New") ? name + 3 : name + 2;
            string type = string.Concat(line.Skip(from).Take(typeEnd - from).Select(t => t.Key).TakeWhile(t => t != "("));
            var node = new SyntaxNode(line[name].Value, line[name].Key, (int)kind);
            node.Range.EndPoint = end;
            node.AddAttribute(new SyntaxAttribute(line[name + 2].Value, DataTypeAttribute, type));
            parent.AddChild(node);
        }

        /// <summary>
        /// Whether the statement after the line opens a Get or Set block (else the property is auto-implemented).
        /// </summary>
        private bool HasAccessors(int row)
        {
            for (int i = row + 1; i < Strings.Count; i++)
            {
                string text = Strings[i].Trim();
                if (text.Length == 0 || text.StartsWith("'"))
                    continue;
                string[] words = text.Split(' ', '(');
                int w = 0;
                while (w < words.Length - 1 && VbModifiers.Contains(words[w], StringComparer.OrdinalIgnoreCase))
                    w++;
                return Is(words[w], "Get") || Is(words[w], "Set");
            }

            return false;
        }

        private static bool Is(string word, string keyword)
        {
            return string.Equals(word, keyword, StringComparison.OrdinalIgnoreCase);
        }
    }
}

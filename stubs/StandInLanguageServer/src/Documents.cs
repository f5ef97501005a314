/*
 * The stand-in language server's work on the open documents: it keeps their text (full and
 * incremental changes), publishes diagnostics of its own (unbalanced brackets; in xml unclosed and
 * mismatched tags), completes keywords of the document's language and the document's words, gives
 * hover, definition (first occurrence), references and highlights of a word, folding ranges by
 * brackets and indentation (xml by elements), and formats the indentation by the depth of brackets,
 * lua blocks and xml elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandInLanguageServer
{
    public class Documents
    {
        private static readonly Dictionary<string, string[]> Keywords = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["java"] = "abstract boolean break byte case catch char class continue default do double else enum extends final finally float for if implements import instanceof int interface long new package private protected public return short static super switch this throw throws try void while".Split(' '),
            ["lua"] = "and break do else elseif end false for function goto if in local nil not or repeat return then true until while".Split(' '),
            ["powershell"] = "begin break catch class continue data do dynamicparam else elseif end exit filter finally for foreach function if in param process return switch throw trap try until using while".Split(' '),
            ["xml"] = "xml version encoding standalone CDATA DOCTYPE ELEMENT ATTLIST ENTITY".Split(' '),
        };

        private const string Open = "([{";
        private const string Close = ")]}";

        private readonly Action<string, JObject> notify;
        private readonly Dictionary<string, Document> documents = new Dictionary<string, Document>();

        public Documents(Action<string, JObject> notify)
        {
            this.notify = notify;
        }

        /// <summary>
        /// Handles one request or notification; null means the method is not known.
        /// </summary>
        public JToken Handle(string method, JObject p)
        {
            switch (method)
            {
                case "initialize":
                    return new JObject
                    {
                        ["capabilities"] = new JObject
                        {
                            ["textDocumentSync"] = 2,
                            ["completionProvider"] = new JObject { ["triggerCharacters"] = new JArray(".") },
                            ["hoverProvider"] = true,
                            ["definitionProvider"] = true,
                            ["referencesProvider"] = true,
                            ["documentHighlightProvider"] = true,
                            ["foldingRangeProvider"] = true,
                            ["documentFormattingProvider"] = true,
                            ["documentRangeFormattingProvider"] = true,
                        },
                        ["serverInfo"] = new JObject { ["name"] = "StandInLanguageServer", ["version"] = "1.0" },
                    };
                case "shutdown":
                    return JValue.CreateNull();
                case "textDocument/didOpen":
                    {
                        var item = (JObject)p["textDocument"];
                        var doc = new Document(item.Value<string>("uri"), item.Value<string>("languageId"), item.Value<string>("text") ?? string.Empty);
                        documents[doc.Uri] = doc;
                        Publish(doc);
                        return JValue.CreateNull();
                    }

                case "textDocument/didChange":
                    {
                        var doc = Get(p);
                        foreach (JObject change in p["contentChanges"])
                        {
                            if (change["range"] is JObject range)
                            {
                                int start = doc.Offset(range["start"]);
                                int end = doc.Offset(range["end"]);
                                doc.Text = doc.Text.Substring(0, start) + change.Value<string>("text") + doc.Text.Substring(end);
                            }
                            else
                                doc.Text = change.Value<string>("text") ?? string.Empty;
                        }

                        Publish(doc);
                        return JValue.CreateNull();
                    }

                case "textDocument/didClose":
                    documents.Remove(p["textDocument"].Value<string>("uri"));
                    return JValue.CreateNull();
                case "initialized":
                case "$/cancelRequest":
                case "$/setTrace":
                case "textDocument/didSave":
                case "workspace/didChangeConfiguration":
                    return JValue.CreateNull();
                case "textDocument/completion":
                    return Completion(Get(p), p["position"]);
                case "textDocument/hover":
                    return Hover(Get(p), p["position"]);
                case "textDocument/definition":
                    {
                        var doc = Get(p);
                        string word = doc.WordAt(doc.Offset(p["position"]), out _);
                        var first = word == null ? null : doc.Occurrences(word).Cast<int?>().FirstOrDefault();
                        return first == null ? (JToken)new JArray() : new JArray(doc.Location(first.Value, word.Length));
                    }

                case "textDocument/references":
                    {
                        var doc = Get(p);
                        string word = doc.WordAt(doc.Offset(p["position"]), out _);
                        bool includeDeclaration = p["context"]?.Value<bool?>("includeDeclaration") ?? true;
                        var result = new JArray();
                        if (word != null)
                        {
                            foreach (var d in documents.Values)
                            {
                                foreach (int offset in d.Occurrences(word).Skip(includeDeclaration || d != doc ? 0 : 1))
                                    result.Add(d.Location(offset, word.Length));
                            }
                        }

                        return result;
                    }

                case "textDocument/documentHighlight":
                    {
                        var doc = Get(p);
                        string word = doc.WordAt(doc.Offset(p["position"]), out _);
                        return new JArray((word == null ? Enumerable.Empty<int>() : doc.Occurrences(word))
                            .Select(x => new JObject { ["range"] = doc.Range(x, x + word.Length), ["kind"] = 1 }));
                    }

                case "textDocument/foldingRange":
                    return FoldingRanges(Get(p));
                case "textDocument/formatting":
                    return Format(Get(p), p["options"], 0, int.MaxValue);
                case "textDocument/rangeFormatting":
                    return Format(Get(p), p["options"], p["range"]["start"].Value<int>("line"), p["range"]["end"].Value<int>("line"));
                default:
                    return null;
            }
        }

        private Document Get(JObject p)
        {
            string uri = p["textDocument"].Value<string>("uri");
            return documents.TryGetValue(uri, out var doc)
                ? doc
                : throw new InvalidOperationException("Document is not open: " + uri);
        }

        private void Publish(Document doc)
        {
            var diagnostics = new JArray();
            var unclosed = new List<int>();
            foreach (var pair in Pairs(doc, unclosed))
            {
                if (pair.open < 0)
                    diagnostics.Add(Diagnostic(doc, pair.close, "Unmatched '" + doc.Token(pair.close) + "'."));
            }

            foreach (int i in unclosed)
                diagnostics.Add(Diagnostic(doc, i, "'" + doc.Token(i) + "' is not closed."));

            notify("textDocument/publishDiagnostics", new JObject { ["uri"] = doc.Uri, ["diagnostics"] = diagnostics });
        }

        private static IEnumerable<(int open, int close)> Pairs(Document doc, List<int> unclosed)
            => doc.LanguageId == "xml" ? TagPairs(doc, unclosed) : BracketPairs(doc, unclosed);

        /// <summary>
        /// Pairs each closing bracket with its opening one (open is -1 when there is none); an
        /// opening bracket left open by a closing one of an outer pair goes to unclosed.
        /// </summary>
        private static IEnumerable<(int open, int close)> BracketPairs(Document doc, List<int> unclosed)
        {
            var stack = new List<int>();
            foreach (int i in doc.CodeOffsets())
            {
                char c = doc.Text[i];
                if (Open.IndexOf(c) >= 0)
                    stack.Add(i);
                else if (Close.IndexOf(c) >= 0)
                {
                    int match = stack.FindLastIndex(x => Open.IndexOf(doc.Text[x]) == Close.IndexOf(c));
                    if (match < 0)
                    {
                        yield return (-1, i);
                        continue;
                    }

                    unclosed.AddRange(stack.Skip(match + 1));
                    yield return (stack[match], i);
                    stack.RemoveRange(match, stack.Count - match);
                }
            }

            unclosed.AddRange(stack);
        }

        /// <summary>
        /// Pairs each xml end tag with the start tag of its name, as BracketPairs pairs brackets.
        /// </summary>
        private static IEnumerable<(int open, int close)> TagPairs(Document doc, List<int> unclosed)
        {
            var stack = new List<(int offset, string name)>();
            foreach (var tag in doc.Tags())
            {
                if (!tag.end)
                {
                    if (!tag.empty)
                        stack.Add((tag.offset, tag.name));
                    continue;
                }

                int match = stack.FindLastIndex(x => x.name == tag.name);
                if (match < 0)
                {
                    yield return (-1, tag.offset);
                    continue;
                }

                unclosed.AddRange(stack.Skip(match + 1).Select(x => x.offset));
                yield return (stack[match].offset, tag.offset);
                stack.RemoveRange(match, stack.Count - match);
            }

            unclosed.AddRange(stack.Select(x => x.offset));
        }

        private static JObject Diagnostic(Document doc, int offset, string message)
        {
            return new JObject
            {
                ["range"] = doc.Range(offset, offset + 1),
                ["severity"] = 1,
                ["code"] = doc.LanguageId == "xml" ? "tag" : "bracket",
                ["source"] = "stand-in",
                ["message"] = message,
            };
        }

        private static JToken Completion(Document doc, JToken position)
        {
            int offset = doc.Offset(position);
            int start = offset;
            while (start > 0 && doc.IsWordChar(doc.Text[start - 1]))
                start--;
            string prefix = doc.Text.Substring(start, offset - start);

            var keywords = Keywords.TryGetValue(doc.LanguageId ?? string.Empty, out var k) ? k : new string[0];
            var items = new JArray();
            var seen = new HashSet<string>();
            foreach (string keyword in keywords.Where(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                if (seen.Add(keyword))
                    items.Add(new JObject { ["label"] = keyword, ["kind"] = 14, ["detail"] = "keyword" });
            }

            foreach (string word in doc.Words().Where(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && x != prefix))
            {
                if (seen.Add(word))
                    items.Add(new JObject { ["label"] = word, ["kind"] = 1 });
            }

            // PowerShell Editor Services gives every item its insert text (067's repository reads it).
            if (doc.LanguageId == "powershell")
            {
                foreach (JObject item in items)
                    item["insertText"] = item["label"];
            }

            return new JObject { ["isIncomplete"] = false, ["items"] = items };
        }

        private static JToken Hover(Document doc, JToken position)
        {
            string word = doc.WordAt(doc.Offset(position), out int start);
            if (word == null)
                return JValue.CreateNull();
            bool keyword = Keywords.TryGetValue(doc.LanguageId ?? string.Empty, out var k) && k.Contains(word);
            var occurrences = doc.Occurrences(word).ToList();
            string text = keyword
                ? "keyword `" + word + "`"
                : "`" + word + "`: " + occurrences.Count + " occurrence(s), first on line " + (doc.Position(occurrences[0]).line + 1);
            return new JObject
            {
                ["contents"] = new JObject { ["kind"] = "markdown", ["value"] = text },
                ["range"] = doc.Range(start, start + word.Length),
            };
        }

        private static JToken FoldingRanges(Document doc)
        {
            var ranges = new SortedDictionary<int, int>();
            foreach (var pair in Pairs(doc, new List<int>()).Where(x => x.open >= 0))
            {
                int startLine = doc.Position(pair.open).line;
                int endLine = doc.Position(pair.close).line;
                if (endLine > startLine && !ranges.ContainsKey(startLine))
                    ranges[startLine] = endLine;
            }

            // A line followed by more indented lines folds them (xml folds by elements only).
            string[] lines = doc.LanguageId == "xml" ? new string[0] : doc.Lines;
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length == 0 || ranges.ContainsKey(i))
                    continue;
                int indent = Indent(lines[i]);
                int end = i;
                for (int j = i + 1; j < lines.Length; j++)
                {
                    if (lines[j].Trim().Length == 0)
                        continue;
                    if (Indent(lines[j]) <= indent)
                        break;
                    end = j;
                }

                if (end > i)
                    ranges[i] = end;
            }

            // PowerShell Editor Services ends each range a line early, so its last line stays shown
            // (067's parser moves the end back down).
            int shown = doc.LanguageId == "powershell" ? 1 : 0;
            return new JArray(ranges.Select(x => new JObject { ["startLine"] = x.Key, ["endLine"] = x.Value - shown }));
        }

        private static JToken Format(Document doc, JToken options, int firstLine, int lastLine)
        {
            int tabSize = options?.Value<int?>("tabSize") ?? 4;
            bool insertSpaces = options?.Value<bool?>("insertSpaces") ?? true;
            string unit = insertSpaces ? new string(' ', tabSize) : "\t";
            var edits = new JArray();
            string[] lines = doc.Lines;
            int depth = 0;
            int lineStart = 0;
            var code = new HashSet<int>(doc.CodeOffsets());
            var tags = doc.LanguageId == "xml" ? doc.Tags().ToList() : null;
            int tag = 0;
            for (int line = 0; line < lines.Length; line++)
            {
                string text = lines[line];
                string trimmed = text.TrimStart();
                int leading = text.Length - trimmed.Length;
                int opens = 0, closes = 0, leadingCloses = 0;
                bool atStart = true;

                // Xml: start tags open an element, end tags close one (before the line when only
                // end tags and blanks precede them).
                for (int after = lineStart; tags != null && tag < tags.Count && tags[tag].offset < lineStart + text.Length; tag++)
                {
                    var t = tags[tag];
                    opens += t.end || t.empty ? 0 : 1;
                    closes += t.end ? 1 : 0;
                    bool leadingClose = t.end && after >= 0 && doc.Text.Substring(after, t.offset - after).Trim().Length == 0;
                    leadingCloses += leadingClose ? 1 : 0;
                    after = leadingClose ? t.stop : -1;
                }

                for (int i = leading; tags == null && i < text.Length; i++)
                {
                    if (!code.Contains(lineStart + i))
                    {
                        atStart = false;
                        continue;
                    }

                    var block = doc.Block(text, i);
                    opens += block.open;
                    closes += block.close;
                    leadingCloses += atStart ? block.close : 0;
                    if (Open.IndexOf(text[i]) >= 0)
                        opens++;
                    else if (Close.IndexOf(text[i]) >= 0)
                    {
                        closes++;
                        if (atStart)
                            leadingCloses++;
                        continue;
                    }

                    if (!char.IsWhiteSpace(text[i]))
                        atStart = false;
                }

                string indent = string.Concat(Enumerable.Repeat(unit, Math.Max(0, depth - leadingCloses)));
                if (line >= firstLine && line <= lastLine && trimmed.Length > 0 && text.Substring(0, leading) != indent)
                {
                    edits.Add(new JObject
                    {
                        ["range"] = new JObject
                        {
                            ["start"] = new JObject { ["line"] = line, ["character"] = 0 },
                            ["end"] = new JObject { ["line"] = line, ["character"] = leading },
                        },
                        ["newText"] = indent,
                    });
                }

                depth = Math.Max(0, depth + opens - closes);
                lineStart += text.Length + 1;
            }

            return edits;
        }

        private static int Indent(string line)
        {
            int n = 0;
            foreach (char c in line)
            {
                if (c == ' ')
                    n++;
                else if (c == '\t')
                    n += 4;
                else
                    break;
            }

            return n;
        }

        private sealed class Document
        {
            public Document(string uri, string languageId, string text)
            {
                Uri = uri;
                LanguageId = languageId;
                Text = text;
            }

            public string Uri { get; }

            public string LanguageId { get; }

            public string Text { get; set; }

            // Lines split on '\n' only, so offsets count one character per line break ('\r' stays
            // in the line).
            public string[] Lines => Text.Split('\n');

            private string LineComment
            {
                get
                {
                    switch (LanguageId)
                    {
                        case "lua": return "--";
                        case "powershell": return "#";
                        case "xml": return null;
                        default: return "//";
                    }
                }
            }

            public bool IsWordChar(char c)
                => char.IsLetterOrDigit(c) || c == '_' || (LanguageId == "powershell" && (c == '-' || c == '$'));

            /// <summary>
            /// The blocks a lua word starting at text[i] opens and closes, as brackets do.
            /// </summary>
            public (int open, int close) Block(string text, int i)
            {
                if (LanguageId != "lua" || (i > 0 && IsWordChar(text[i - 1])))
                    return (0, 0);
                int end = i;
                while (end < text.Length && IsWordChar(text[end]))
                    end++;
                switch (text.Substring(i, end - i))
                {
                    case "function": case "do": case "then": case "repeat": return (1, 0);
                    case "end": case "until": case "elseif": return (0, 1);
                    case "else": return (1, 1);
                    default: return (0, 0);
                }
            }

            /// <summary>
            /// The xml start and end tags in order (comments, CDATA sections, processing instructions
            /// and declarations skipped); stop is the offset after the tag's '>'.
            /// </summary>
            public IEnumerable<(int offset, int stop, string name, bool end, bool empty)> Tags()
            {
                for (int i = Text.IndexOf('<'); i >= 0; i = Text.IndexOf('<', i))
                {
                    var tag = TagAt(i);
                    if (tag.name != null)
                        yield return tag;
                    i = tag.stop;
                }
            }

            public (int offset, int stop, string name, bool end, bool empty) TagAt(int i)
            {
                foreach (var (open, close) in new[] { ("<!--", "-->"), ("<![CDATA[", "]]>") })
                {
                    if (string.CompareOrdinal(Text, i, open, 0, open.Length) == 0)
                    {
                        int stop = Text.IndexOf(close, i + open.Length, StringComparison.Ordinal);
                        return (i, stop < 0 ? Text.Length : stop + close.Length, null, false, false);
                    }
                }

                bool end = i + 1 < Text.Length && Text[i + 1] == '/';
                int start = i + (end ? 2 : 1), nameEnd = start;
                while (nameEnd < Text.Length && (IsWordChar(Text[nameEnd]) || ":-.".IndexOf(Text[nameEnd]) >= 0))
                    nameEnd++;
                if (nameEnd == start)
                    return (i, i + 1, null, false, false);
                int gt = Text.IndexOf('>', nameEnd);
                return (i, gt < 0 ? Text.Length : gt + 1, Text.Substring(start, nameEnd - start), end, gt > 0 && Text[gt - 1] == '/');
            }

            /// <summary>
            /// The bracket at offset i, or in xml the tag's name in its start or end tag's brackets.
            /// </summary>
            public string Token(int i)
            {
                if (LanguageId != "xml")
                    return Text[i].ToString();
                var tag = TagAt(i);
                return (tag.end ? "</" : "<") + tag.name + ">";
            }

            public int Offset(JToken position)
            {
                int line = position.Value<int>("line");
                int character = position.Value<int>("character");
                int offset = 0;
                string[] lines = Lines;
                for (int i = 0; i < line && i < lines.Length; i++)
                    offset += lines[i].Length + 1;
                return Math.Min(Text.Length, offset + (line < lines.Length ? Math.Min(character, lines[line].Length) : 0));
            }

            public (int line, int character) Position(int offset)
            {
                int line = 0, lineStart = 0;
                for (int i = 0; i < offset && i < Text.Length; i++)
                {
                    if (Text[i] == '\n')
                    {
                        line++;
                        lineStart = i + 1;
                    }
                }

                return (line, offset - lineStart);
            }

            public JObject Range(int start, int end)
            {
                var s = Position(start);
                var e = Position(end);
                return new JObject
                {
                    ["start"] = new JObject { ["line"] = s.line, ["character"] = s.character },
                    ["end"] = new JObject { ["line"] = e.line, ["character"] = e.character },
                };
            }

            public JObject Location(int offset, int length)
                => new JObject { ["uri"] = Uri, ["range"] = Range(offset, offset + length) };

            public string WordAt(int offset, out int start)
            {
                start = offset;
                while (start > 0 && IsWordChar(Text[start - 1]))
                    start--;
                int end = offset;
                while (end < Text.Length && IsWordChar(Text[end]))
                    end++;
                return end > start ? Text.Substring(start, end - start) : null;
            }

            public IEnumerable<string> Words()
            {
                var word = new StringBuilder();
                foreach (char c in Text + " ")
                {
                    if (IsWordChar(c))
                        word.Append(c);
                    else if (word.Length > 0)
                    {
                        if (!char.IsDigit(word[0]))
                            yield return word.ToString();
                        word.Clear();
                    }
                }
            }

            public IEnumerable<int> Occurrences(string word)
            {
                for (int i = Text.IndexOf(word, StringComparison.Ordinal); i >= 0; i = Text.IndexOf(word, i + 1, StringComparison.Ordinal))
                {
                    if ((i == 0 || !IsWordChar(Text[i - 1])) && (i + word.Length == Text.Length || !IsWordChar(Text[i + word.Length])))
                        yield return i;
                }
            }

            /// <summary>
            /// Offsets of the characters outside strings and line comments.
            /// </summary>
            public IEnumerable<int> CodeOffsets()
            {
                string comment = LineComment;
                char quote = '\0';
                for (int i = 0; i < Text.Length; i++)
                {
                    char c = Text[i];
                    if (c == '\n')
                    {
                        quote = '\0';
                        continue;
                    }

                    if (quote != '\0')
                    {
                        if (c == quote)
                            quote = '\0';
                        continue;
                    }

                    if (c == '"' || (c == '\'' && LanguageId != "xml"))
                    {
                        quote = c;
                        continue;
                    }

                    if (comment != null && string.CompareOrdinal(Text, i, comment, 0, comment.Length) == 0)
                    {
                        while (i + 1 < Text.Length && Text[i + 1] != '\n')
                            i++;
                        continue;
                    }

                    yield return i;
                }
            }
        }
    }
}

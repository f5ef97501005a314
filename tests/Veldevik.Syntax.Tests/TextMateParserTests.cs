using System.Drawing;
using System.Linq;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.TextMate;
using Xunit;

namespace Veldevik.Syntax.Tests
{
    public class TextMateParserTests
    {
        private static TextMateParser Parse(string fileName, string text)
        {
            var parser = new TextMateParser();
            parser.FileName = fileName;
            parser.Strings.Text = text;
            parser.ReparseText();
            return parser;
        }

        [Theory]
        [InlineData("a.js", "function greet(name) {\n    const message = name;\n    mes\n}", "function", 3, "message", "For Loop")]
        [InlineData("a.py", "def compute(value):\n    total = value\n    tot\n", "def", 2, "total", null)]
        [InlineData("a.cs", "class Foo {\n    int count;\n    cou\n}", "class", 2, "count", "Region Start")]
        public void ColoursFoldsAndCompletesWordsAndSnippets(string file, string text, string keyword, int foldEnd, string word, string snippet)
        {
            var parser = Parse(file, text);
            Assert.NotNull(parser.LanguageDefinition.Grammar);

            int state = 0;
            var tokens = GenericParserTests.Colour(parser, parser.Strings[0], ref state);
            var keywordStyle = parser.Scheme.Styles[parser.Scheme.Styles.IndexOf(tokens.First(t => t.Text == keyword).Style)];
            Assert.False(keywordStyle.ForeColor.IsEmpty);
            Assert.DoesNotContain(tokens, t => t.Text.Contains(keyword) && t.Text != keyword);

            var fold = parser.FoldedRanges.Cast<FoldedRange>().Single(r => r.StartPoint.Y == 0);
            Assert.Equal(foldEnd, fold.EndPoint.Y);

            string line = parser.Strings[2];
            var e = new CodeCompletionArgs { CompletionType = CodeCompletionType.CompleteWord };
            parser.CodeCompletion(line, new StringItemInfo[line.Length], new Point(line.Length, 2), e);
            Assert.True(e.NeedShow);
            Assert.Equal(4, e.StartPosition.X);
            var names = ((IListMembers)e.Provider).Select(m => m.Name).ToList();
            Assert.Contains(word, names);
            if (snippet != null)
                Assert.Contains(snippet, names);
        }

        [Fact]
        public void ALineThatClosesAndOpensABlockEndsTheEnclosingFoldAndStartsTheNext()
        {
            var parser = Parse("a.js", "if (x) {\n    a();\n} else {\n    b();\n}");
            var folds = parser.FoldedRanges.Cast<FoldedRange>().Select(r => (r.StartPoint.Y, r.EndPoint.Y)).ToList();
            Assert.Contains((0, 2), folds);
            Assert.Contains((2, 4), folds);
        }

        [Fact]
        public void SmartIndentAddsOneLevelAfterABlockOpenerAndKeepsTheOpenersIndentOnItsCloser()
        {
            var parser = Parse("a.js", "  if (x) {\n\n  }");
            Assert.Equal("      ", parser.GetSmartIndentString(1, true, true, 4));
            Assert.Equal("  \t", parser.GetSmartIndentString(1, true, false, 4));
            Assert.Equal("  ", parser.GetSmartIndentString(2, true, true, 4));
            Assert.Null(parser.GetSmartIndentString(1, false, true, 4));
        }
    }
}

using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Veldevik.Common;
using Veldevik.Common.Python;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Python;
using Xunit;

public class PythonParserTests
{
    const string Src =
        "class Shape:\n" +                 // 0
        "    def __init__(self, w):\n" +   // 1
        "        self.width = w\n" +        // 2
        "    def area(self):\n" +           // 3
        "        return self.width\n" +     // 4
        "def add(a, b):\n" +                // 5
        "    \"\"\"Adds two numbers.\"\"\"\n" + // 6
        "    return a + b\n" +              // 7
        "count = 1\n" +                     // 8
        "sh = Shape(2)\n" +                 // 9
        "add(count, 2)\n" +                 // 10
        "name = 'abc'\n" +                  // 11
        "items = [1, 2]\n" +                // 12
        "table = {'a': 1}\n";               // 13

    static T Parse<T>(string text, ICodeEnvironment env = null) where T : PythonParser, new()
    {
        var p = new T { FileName = "/tmp/test.py", CodeEnvironment = env };
        p.Strings = new StringList(StringList.SplitLines(text));
        p.ReparseText();
        return p;
    }

    static CodeCompletionArgs Complete(PythonParser p, string text, CodeCompletionType type, Point pos)
    {
        var e = new CodeCompletionArgs { CompletionType = type };
        p.CodeCompletion(StringList.SplitLines(text)[pos.Y], null, pos, e);
        return e;
    }

    static List<string> Names(PythonParser p, string text, Point pos) =>
        ((IListMembers)Complete(p, text, CodeCompletionType.ListMembers, pos).Provider)?.Cast<IListMember>().Select(m => m.Name).ToList() ?? new List<string>();

    [Fact]
    public void OutlineAndSyntaxErrors()
    {
        var p = Parse<PythonParser>(Src + "empty = {}\nunit = ()\n");
        var decls = p.SyntaxTree.Root.ChildList.Where(n => n.NodeType == (int)PythonNodeType.Class || n.NodeType == (int)PythonNodeType.Method)
            .Select(n => n.Name + ":" + string.Join(",", n.ChildList.Where(c => c.NodeType == (int)PythonNodeType.Method).Select(c => c.Name)));
        Assert.Equal(new[] { "Shape:__init__,area", "add:" }, decls);
        var errors = new List<ISyntaxError>();
        Assert.Equal(0, p.GetSyntaxErrors(errors));
        p = Parse<PythonParser>("def f(a:\n    return a\nx = (1, \n");
        Assert.NotEqual(0, p.GetSyntaxErrors(errors));
    }

    [Theory]
    [InlineData("sh.", "__init__,area,width")]
    [InlineData("name.", "upper")]
    [InlineData("items.", "append")]
    [InlineData("table.", "keys")]
    public void MemberCompletionForClassAndBuiltins(string line, string expected)
    {
        var text = Src + line;
        var p = Parse<PythonParser>(text);
        var names = Names(p, text, new Point(line.Length, 14));
        Assert.True(expected.Contains(",") ? string.Join(",", names) == expected : names.Contains(expected), string.Join(",", names));
    }

    [Fact]
    public void ParameterInfoInCall()
    {
        var p = Parse<PythonParser>(Src);
        var e = Complete(p, Src, CodeCompletionType.ParameterInfo, new Point(11, 10));
        var member = (IListMember)((IParameterInfo)e.Provider)[0];
        Assert.Equal("add", member.Name);
        Assert.Equal(new[] { "a", "b" }, Enumerable.Range(0, member.Parameters.Count).Select(i => member.Parameters[i].Name));
        Assert.Equal(1, member.CurrentParamIndex);
    }

    [Fact]
    public void TypedParenthesisAndCommaAskForParameterInfoThatMarksTheArgument()
    {
        var p = Parse<PythonParser>(Src);
        foreach (char ch in "(,")
        {
            int interval = 0;
            Assert.True(p.IsCodeCompletionChar(ch, 0, ref interval));
            Assert.Equal(CodeCompletionType.ParameterInfo, p.GetCompletionType(ch));
        }
        var info = (IParameterInfo)Complete(p, Src, CodeCompletionType.ParameterInfo, new Point(11, 10)).Provider;   // add(count, |2)
        info.UseHtmlFormatting = true;
        Assert.Equal("add(a, <b>b</b>)", info.GetColumnText(0, 0));
    }

    [Fact]
    public void WordCompletionListsBuiltinFunctionsAndSelectsTheTypedOne()
    {
        var text = Src + "pri";
        var p = Parse<PythonParser>(text);
        var e = Complete(p, text, CodeCompletionType.CompleteWord, new Point(3, 14));
        var members = (IListMembers)e.Provider;
        Assert.Equal("print", members[e.SelIndex].Name);
        Assert.Contains("enumerate", members.Cast<IListMember>().Select(m => m.Name));
    }

    [Fact]
    public void QuickInfoOnName()
    {
        var p = Parse<PythonParser>(Src);
        var e = Complete(p, Src, CodeCompletionType.QuickInfo, new Point(1, 10));
        Assert.Equal("add(a: object, b: object)\r\nAdds two numbers.", ((IQuickInfo)e.Provider).Text);
    }

    [Fact]
    public void ParameterInfoAndQuickInfoAtTheEdgesOfAName()
    {
        var p = Parse<PythonParser>(Src);
        // Right after 'add(' the first argument is current; on 'Shape', after a space, its quick info shows.
        var e = Complete(p, Src, CodeCompletionType.ParameterInfo, new Point(4, 10));
        Assert.Equal(0, ((IListMember)((IParameterInfo)e.Provider)[0]).CurrentParamIndex);
        e = Complete(p, Src, CodeCompletionType.QuickInfo, new Point(5, 9));
        Assert.Equal("Shape", ((IQuickInfo)e.Provider).Symbol);
    }

    [Fact]
    public void ParameterInfoOfMethodCalledThroughInstanceSkipsSelf()
    {
        var text = "class C:\n    def scale(self, factor, offset):\n        pass\nc = C()\nc.scale(3, 4)\n";
        var p = Parse<PythonParser>(text);
        var e = Complete(p, text, CodeCompletionType.ParameterInfo, new Point(11, 4));   // c.scale(3, |4): offset
        Assert.Equal(2, ((IListMember)((IParameterInfo)e.Provider)[0]).CurrentParamIndex);
    }

    [Fact]
    public void DeclarationAndReferencesOfFunctionAndVariable()
    {
        var p = Parse<PythonParser>(Src);
        var decl = p.FindDeclaration(new Point(1, 10));
        Assert.Equal((5, 4), (decl.Line, decl.Column));
        var refs = new RangeList();
        p.FindReferences(new Point(5, 10), refs);
        Assert.Equal(new[] { new Point(0, 8), new Point(4, 10) }, refs.Select(r => r.StartPoint).OrderBy(x => x.Y));
    }

    [Fact]
    public void ImportFromModulesSearchPaths()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pyparser-" + System.Guid.NewGuid().ToString("N"))).FullName;
        File.WriteAllText(Path.Combine(dir, "geometry.py"), "def circle_area(r):\n    return 3.14 * r * r\nclass Square:\n    pass\n");
        var text = "import geometry\nfrom geometry import circle_area\ncircle_area(1)\ngeometry.";
        var p = Parse<PythonParser>(text, new CodeEnvironment(null, new[] { dir }));
        Assert.Equal(new[] { "circle_area", "Square" }, Names(p, text, new Point(9, 3)));
        Assert.Equal(Path.Combine(dir, "geometry.py"), p.FindDeclaration(new Point(2, 2)).FileName);
    }

    [Fact]
    public void IronPythonCompletesDotNetTypes()
    {
        var text = "import clr\nfrom System.Text import StringBuilder\nsb = StringBuilder()\n";
        var env = new CodeEnvironment(null, new string[0], new[] { "System" }, null, TechnologyEnvironment.NetCore);
        var names = Names(Parse<IronPythonParser>(text + "sb.", env), text + "sb.", new Point(3, 3));
        Assert.Contains("Append", names);
        Assert.Contains("Length", names);
        Assert.Contains("AddReference", Names(Parse<IronPythonParser>(text + "clr.", env), text + "clr.", new Point(4, 3)));
    }

    [Fact]
    public void MembersOfCallResultsComeFromTheReturnedType()
    {
        // str.split gives a list.
        var text = Src + "name.split().\n";
        Assert.Contains("append", Names(Parse<PythonParser>(text), text, new Point(13, 14)));
    }

    [Fact]
    public void ScopeResolutionClassMethodLocalShadowing()
    {
        var text = "x = 1\nclass C:\n    x = 'c'\n    def m(self, x):\n        y = x\n        x = [1]\n        return x\nz = x\n";
        var p = Parse<PythonParser>(text);
        Assert.Equal(3, p.FindDeclaration(new Point(12, 4)).Line);   // parameter shadows class and module x
        Assert.Equal(5, p.FindDeclaration(new Point(15, 6)).Line);   // local assignment shadows the parameter
        Assert.Equal(0, p.FindDeclaration(new Point(4, 7)).Line);    // module level sees the module x
    }

    [Fact]
    public void TripleQuotedStringAcrossLines()
    {
        var text = "def f():\n    \"\"\"First line\n    second # not a comment\n    \"\"\"\n    return 1\n";
        var p = Parse<PythonParser>(text);
        int state = 0;
        var styles = new List<int>();
        foreach (var line in StringList.SplitLines(text).Take(4))
        {
            var data = new StringItemInfo[line.Length];
            state = p.ParseText(state, 0, line, ref data);
            styles.Add(state);
        }
        Assert.Equal(new[] { 0, 1, 1, 0 }, styles);
        var doc = "    \"\"\"It's f.\"\"\"";
        var docData = new StringItemInfo[doc.Length];
        Assert.Equal(0, p.ParseText(0, 0, doc, ref docData));   // an apostrophe does not close the docstring
        var e = Complete(p, text, CodeCompletionType.QuickInfo, new Point(4, 0));
        Assert.Equal("f()\r\nFirst line\r\n    second # not a comment", ((IQuickInfo)e.Provider).Text);
    }

    [Fact]
    public void PlainStringAfterABytesLiteralIsColouredAsAString()
    {
        var p = Parse<PythonParser>("y = 'b'\n");
        byte Colour(string line) { var d = new StringItemInfo[line.Length]; p.ParseText(0, 0, line, ref d); return d[4].Data; }
        byte str = Colour("y = 'b'");
        Assert.NotEqual(str, Colour("x = b'a'"));
        Assert.Equal(str, Colour("y = 'b'"));
    }

    [Fact]
    public void TripleQuotedBytesLiteralIsColouredAsBytes()
    {
        var p = Parse<PythonParser>("x = b'''a'''\n");
        byte Colour(string line) { var d = new StringItemInfo[line.Length]; p.ParseText(0, 0, line, ref d); return d[4].Data; }
        Assert.Equal(Colour("x = b'a'"), Colour("x = b'''a'''"));
    }

    [Fact]
    public void JoiningLinesKeepsMethodColours()
    {
        var p = Parse<PythonParser>("def foo():\n    pass\nx = 1\nfoo()\n");
        byte Colour(int line) { var d = new StringItemInfo[5]; p.ParseText(0, line, "foo()", ref d); return d[0].Data; }
        byte method = Colour(3);
        Assert.NotEqual(Colour(1), method);
        p.PositionChanged(8, 1, 0, -1);   // Delete at the end of "    pass" joins "x = 1" to it
        Assert.Equal(method, Colour(2));
        p.PositionChanged(5, 2, 0, -1);   // and at the end of "foo()" the empty last line
        Assert.Equal(method, Colour(2));
    }
}

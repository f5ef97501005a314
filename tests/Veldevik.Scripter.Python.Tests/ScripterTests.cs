using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Xunit;
using Py = Veldevik.Scripter.Python;
using Ipy = Veldevik.Scripter.IronPython;

namespace Veldevik.Scripter.Python.Tests
{
    internal static class Scripts
    {
        /// <summary>
        /// A project of two files, the second using the first's function, each file running in
        /// the same scope.
        /// </summary>
        public static string Project()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pyproj_" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(dir, "a.py"), "def twice(x):\n    return 2 * x\n");
            File.WriteAllText(Path.Combine(dir, "b.py"), "print(twice(21))\n");
            var project = Path.Combine(dir, "demo.pyproj");
            File.WriteAllText(project, "<Project><PropertyGroup><Name>demo</Name></PropertyGroup><ItemGroup><Compile Include=\"a.py\" /><Compile Include=\"b.py\" /></ItemGroup></Project>");
            return project;
        }
    }

    public class LicenceTests
    {
        [Fact]
        public void PythonScriptRunRefusesWithoutLicence() => Assert.Throws<LicenseException>(() => new Py.ScriptRun());

        [Fact]
        public void IronPythonScriptRunRefusesWithoutLicence() => Assert.Throws<LicenseException>(() => new Ipy.ScriptRun());
    }

    /// <summary>
    /// pythonnet's runtime is one per process: these tests run one after another.
    /// </summary>
    [Collection("python")]
    public class PythonHostTests
    {
        private static string TempScript(string code)
        {
            var path = Path.Combine(Path.GetTempPath(), "pyscr_" + Guid.NewGuid().ToString("N") + ".py");
            File.WriteAllText(path, code);
            return path;
        }

        [Fact]
        public void RunsFileWithGlobalItemsAndCapturesOutput()
        {
            var run = new PythonRun();
            var output = new StringBuilder();
            run.GlobalItems.Add(new Py.ScriptGlobalItem("greeting", "hello"));
            run.ScriptSource.FromScriptFile(TempScript("print(greeting, 6 * 7)\n"));
            run.ScriptHost.TextOutputCallback = s => output.Append(s);
            run.Run();
            Assert.Equal("hello 42\n", output.ToString());
        }

        [Fact]
        public void RunsCodeAndFunctionWithArguments()
        {
            var run = new PythonRun();
            run.ScriptSource.FromScriptCode("def add(a, b):\n    return a + b\n");
            Assert.Equal(5L, Convert.ToInt64(run.RunFunction("add", new object[] { 2, 3 })));
        }

        [Fact]
        public void EvaluatesExpressionWithGlobalItems()
        {
            var run = new PythonRun();
            run.GlobalItems.Add(new Py.ScriptGlobalItem("factor", 21));
            Assert.Equal(42L, Convert.ToInt64(run.EvaluateExpression("factor * 2")));
        }

        [Fact]
        public void RunsProjectFilesInOneScope()
        {
            var run = new PythonRun();
            var output = new StringBuilder();
            run.ScriptSource.FromScriptProject(Scripts.Project());
            run.ScriptHost.TextOutputCallback = s => output.Append(s);
            run.Run();
            Assert.Equal("42\n", output.ToString());
        }

        [Fact]
        public void ChangedSourceIsCompiledAgainAndRunsNewCode()
        {
            var run = new PythonRun();
            var output = new StringBuilder();
            run.ScriptHost.TextOutputCallback = s => output.Append(s);
            run.ScriptSource.FromScriptCode("print('a')");
            run.Run();
            Assert.True(run.Compiled);
            run.ScriptSource.FromScriptCode("print('b')");
            Assert.False(run.Compiled);
            run.Run();
            Assert.Equal("a\nb\n", output.ToString());
        }

        [Fact]
        public void ItemsSetAsATypeShowOnlyThatTypesMembers()
        {
            var run = new PythonRun();
            run.GlobalItems.Add(new Py.ScriptGlobalItem<IDisposable>("asDisposable", new MemoryStream()));
            ((Py.PythonScriptHost)run.ScriptHost).PreRunAction = scope => scope.Set("asStream", new MemoryStream(), typeof(Stream));
            Assert.Equal("False True", run.EvaluateExpression("f'{hasattr(asDisposable, \"Length\")} {hasattr(asStream, \"Length\")}'"));
        }

        [Fact]
        public void RunsCodeAndFileInAnotherProcess()
        {
            var run = new PythonRun();
            run.ScriptSource.FromScriptCode("import sys\nsys.exit(3)\n");
            Assert.Equal(3, run.RunProcess());
            run.ScriptSource.FromScriptFile(TempScript("import sys\nsys.exit(int(sys.argv[1]))\n"));
            Assert.Equal(4, run.RunProcess(new[] { "4" }));
        }

        [Fact]
        public void RunsMainFileOfProjectInAnotherProcessFromFolderWithSpace()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "py proj " + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(dir, "main.py"), "import sys\nsys.exit(5)\n");
            File.WriteAllText(Path.Combine(dir, "helper.py"), "import sys\nsys.exit(6)\n");
            var project = Path.Combine(dir, "demo.pyproj");
            File.WriteAllText(project, "<Project><PropertyGroup><Name>demo</Name></PropertyGroup><ItemGroup><Compile Include=\"main.py\" /><Compile Include=\"helper.py\" /></ItemGroup></Project>");
            var run = new PythonRun();
            run.ScriptSource.FromScriptProject(project);
            Assert.Equal(5, run.RunProcess());
        }

        [Fact]
        public void EngineReadsVersionAndErrorIndicator()
        {
            Assert.Equal(3, Py.ScriptEngine.PythonVersion.Major);
            using (global::Python.Runtime.Py.GIL())
                Assert.False(Py.ScriptEngine.IsErrorOccurred());
        }

        [Fact]
        public void SyntaxErrorsAreDiagnosticsWithLineAndColumn()
        {
            var run = new PythonRun();
            var file = TempScript("x = 1\ny = (2 +\n");
            run.ScriptSource.FromScriptFile(file);
            Assert.False(run.Compile());
            var error = Assert.Single(run.ScriptHost.CompilerErrors);
            Assert.Equal((ScriptCompilationDiagnosticKind.Error, 1, 4, file), (error.Kind, error.Line, error.Column, error.FileName));
            Assert.Equal(error, Assert.Single(run.Errors));
        }
    }

    public class IronPythonHostTests
    {
        [Fact]
        public void RunsFileWithGlobalItemsAndCapturesOutput()
        {
            var run = new IronPythonRun();
            var output = new StringBuilder();
            var path = Path.Combine(Path.GetTempPath(), "ipyscr_" + Guid.NewGuid().ToString("N") + ".py");
            File.WriteAllText(path, "print(greeting, 6 * 7)\n");
            run.GlobalItems.Add(new Ipy.ScriptGlobalItem("greeting", "hello"));
            run.ScriptSource.FromScriptFile(path);
            run.ScriptHost.TextOutputCallback = s => output.Append(s);
            run.Run();
            Assert.Equal("hello 42\n", output.ToString().Replace("\r\n", "\n"));
        }

        [Fact]
        public void RunsCodeAndFunctionWithArguments()
        {
            var run = new IronPythonRun();
            run.ScriptSource.FromScriptCode("def add(a, b):\n    return a + b\n");
            Assert.Equal(5, run.RunFunction("add", new object[] { 2, 3 }));
        }

        [Fact]
        public void EvaluatesExpressionWithGlobalItems()
        {
            var run = new IronPythonRun();
            run.GlobalItems.Add(new Ipy.ScriptGlobalItem("factor", 21));
            Assert.Equal(42, run.EvaluateExpression("factor * 2"));
        }

        [Fact]
        public void RunsProjectFilesInOneScope()
        {
            var run = new IronPythonRun();
            var output = new StringBuilder();
            run.ScriptSource.FromScriptProject(Scripts.Project());
            run.ScriptHost.TextOutputCallback = s => output.Append(s);
            run.Run();
            Assert.Equal("42\n", output.ToString().Replace("\r\n", "\n"));
        }

        [Fact]
        public void SyntaxErrorsAreDiagnosticsWithLineAndColumn()
        {
            var run = new IronPythonRun();
            run.ScriptSource.FromScriptCode("x = 1\ny = 2 +* 3\n");
            Assert.False(run.Compile());
            var error = Assert.Single(run.ScriptHost.CompilerErrors);
            Assert.Equal((ScriptCompilationDiagnosticKind.Error, 1, 7), (error.Kind, error.Line, error.Column));
        }
    }
}

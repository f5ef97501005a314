using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Veldevik.Common.TypeScript.Compiler;
using Xunit;

namespace Veldevik.Scripter.TypeScript.Tests
{
    /// <summary>A .NET object the test scripts reach as a host item.</summary>
    public class Counter
    {
        public int Total { get; set; }

        public int Add(int value) => Total += value;
    }

    public class ScripterTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ts-scripter-" + Guid.NewGuid().ToString("N"));

        public ScripterTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void ScriptRunRefusesWithoutLicence()
        {
            var e = Assert.Throws<LicenseException>(() => new ScriptRun());
            Assert.Contains("No license", e.Message);
        }

        [Fact]
        public void HostRunsCompiledScriptWithHostItems()
        {
            string file = Path.Combine(folder, "main.ts");
            File.WriteAllText(file,
                "declare var counter: any;\n" +
                "var started = counter.Add(2);\n" +
                "function main(x: number): number {\n" +
                "    let doubled: number = x * 2;\n" +
                "    return counter.Add(doubled);\n" +
                "}\n");
            var counter = new Counter();
            using (var run = new TestRun(folder))
            {
                run.ScriptSource.FromScriptFile(file);
                run.ScriptHost.HostItemsConfiguration.AddObject("counter", counter);

                Assert.Equal(42, run.RunFunction("main", new object[] { 20 }));
                Assert.Equal(42, counter.Total);
                Assert.True(run.Executed);
                Assert.Empty(run.Errors);
                // The compiled file and its source map sit in the host's output folder.
                var script = (FileRunnableScript)run.ScriptHost.RunnableScript;
                Assert.Equal(new[] { "VeldevikSystemSupport.js", "main.js" }, script.Files.Select(x => Path.GetFileName(x.OutputFilePath)));
                Assert.Equal(file, script.Files.Last().InputFilePath);

                // A type error stops the run and reaches ScriptError with its position.
                File.WriteAllText(file, "var n: number = \"text\";\n");
                run.Run();
                Assert.True(run.ScriptHost.CompileFailed);
                var error = Assert.Single(run.Errors);
                Assert.Equal(("2322", 1, 5), (error.Code, error.Line, error.Column));
            }
        }

        [Fact]
        public void ProjectOfTypeScriptFilesIsTypeScriptAndRecompilesStaleOutput()
        {
            string file = Path.Combine(folder, "main.ts");
            string project = Path.Combine(folder, "app.json");
            File.WriteAllText(file, "function main(): number { return 1; }\n");
            File.WriteAllText(project, "{\"name\":\"app\",\"files\":[\"main.ts\"]}");
            using (var run = new TestRun(folder))
            {
                run.ScriptLanguage = ScriptLanguage.JavaScript;
                run.ScriptSource.FromScriptProject(project);
                // No language in the project: its .ts files make it TypeScript.
                Assert.Equal(ScriptLanguage.TypeScript, run.ScriptLanguage);
                Assert.Equal(1, run.RunFunction("main"));

                // The source is edited after both outputs were written, but the .js is touched later:
                // the older source map still makes the outputs stale.
                var output = ((FileRunnableScript)run.ScriptHost.RunnableScript).Files.Last();
                File.WriteAllText(file, "function main(): number { return 2; }\n");
                DateTime now = DateTime.Now;
                File.SetLastWriteTime(output.OutputFilePath + ".map", now.AddMinutes(-1));
                File.SetLastWriteTime(file, now);
                File.SetLastWriteTime(output.OutputFilePath, now.AddMinutes(1));
                Assert.Equal(2, run.RunFunction("main"));
            }
        }
    }
}

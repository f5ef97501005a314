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
    }
}

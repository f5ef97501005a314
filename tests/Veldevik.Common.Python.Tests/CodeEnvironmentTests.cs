using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Veldevik.Common.Python;
using Xunit;

namespace Veldevik.Common.Python.Tests
{
    public class CodeEnvironmentTests
    {
        [Fact]
        public void FindsThisMachinesPython()
        {
            string home = CodeEnvironment.PythonPath;
            Assert.True(File.Exists(Path.Combine(home, CodeEnvironment.PythonNameAndExt)));
            Assert.True(File.Exists(Path.Combine(CodeEnvironment.PythonLibPath, "os.py")));

            string libDir = CodeEnvironment.GetPythonConfigVar("LIBDIR");
            Assert.True(Directory.Exists(libDir));
            Assert.Null(CodeEnvironment.GetPythonConfigVar("NO_SUCH_CONFIG_VAR"));

            string dll = PythonPathScheme.FindPythonDll();
            Assert.True(File.Exists(dll));
            Assert.StartsWith("libpython3", Path.GetFileName(dll));
            Assert.StartsWith("libpython3", Path.GetFileName(CodeEnvironment.FindPythonDll(libDir)));
            Assert.Null(CodeEnvironment.FindPythonDll(Path.Combine(libDir, "no-such-folder")));
        }

        [Fact]
        public void RunsScriptWithDoubleQuotedStrings()
        {
            Assert.Equal("a b", CodeEnvironment.RunPythonScriptViaApp("print(\"a\", \"b\")"));
        }

        private class Item : IScriptGlobalItem
        {
            public string Name { get; set; }
            public object Obj { get; set; }
        }

        private static CodeEnvironment Env(string name, params string[] imports) =>
            new CodeEnvironment(new[] { new Item { Name = name, Obj = 1 } }, new[] { "/ignored/" + name }, imports);

        [Fact]
        public void CodeEnvironmentComparer_ComparesInOrderAndIgnoresSearchPaths()
        {
            var comparer = CodeEnvironmentComparer.Default;
            Assert.True(comparer.Equals(Env("app", "os", "sys"), new CodeEnvironment(
                new[] { new Item { Name = "APP", Obj = 1 } }, new string[0], new[] { "os", "sys" })));
            Assert.Equal(comparer.GetHashCode(Env("app", "os")), comparer.GetHashCode(Env("APP", "os")));
            Assert.False(comparer.Equals(Env("app", "os", "sys"), Env("app", "sys", "os")));
            Assert.False(comparer.Equals(Env("app"), Env("app2")));
            Assert.False(comparer.Equals(Env("app"), new CodeEnvironment(Env("app").GlobalItems, null, technology: TechnologyEnvironment.Wpf)));
            Assert.Throws<InvalidOperationException>(() => comparer.Equals(Env("app"), null));
        }

#if NET
        [Fact]
        public void MinimalDotNetCoreDependencies_ByTechnology()
        {
            Assert.Empty(MinimalDotNetCoreDependenciesService.GetReferences(Framework.None, false));

            var system = MinimalDotNetCoreDependenciesService.GetReferences(Framework.System, false);
            Assert.Contains("System.Linq", system);
            Assert.Contains("System.Runtime", system);
            Assert.DoesNotContain("System.Drawing.Primitives", system);

            // Windows Forms adds the drawing assemblies the runtime has; WPF's assemblies exist only on Windows.
            var forms = MinimalDotNetCoreDependenciesService.GetReferences(TechnologyEnvironment.WindowsForms, false, false);
            Assert.Contains("System.Drawing.Primitives", forms);
            var wpf = MinimalDotNetCoreDependenciesService.GetReferences(Framework.Wpf | Framework.System, false);
            Assert.DoesNotContain("System.Drawing.Primitives", wpf);
            Assert.Contains("System.Linq", wpf);

            var paths = MinimalDotNetCoreDependenciesService.GetReferences(TechnologyEnvironment.WpfAndWindowsForms, false, true);
            Assert.All(paths, p => Assert.True(File.Exists(p)));
            Assert.Contains(paths, p => Path.GetFileName(p) == "System.Drawing.Primitives.dll");
        }
#endif
    }
}

using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Veldevik.Common;
using Veldevik.Scripter.Common;
using Xunit;

namespace Veldevik.Scripter.Debugger.Common.Tests
{
    public class ScripterCommonTests
    {
        private class Listener : IProcessRunnerNotification
        {
            public readonly List<string> Events = new List<string>();
            public readonly ManualResetEventSlim Disposed = new ManualResetEventSlim();

            public void OnRunningProcessStarted(Process process) => Events.Add("started");

            public void OnRunningProcessExited(Process process) => Events.Add("exited");

            public void OnRunningProcessDisposed(Process process)
            {
                Events.Add("disposed");
                Disposed.Set();
            }

            public void OnRunningProcessLog(Process process, string data, LogItemKind kind) => Events.Add(kind + ": " + data);
        }

        [Fact]
        public void ProcessRunner_RunsEcho_AndNotifiesListeners()
        {
            var listener = new Listener();
            ProcessRunnerWithNotification.Bind(listener);
            try
            {
                ProcessRunnerWithNotification.Run(new ProcessStartInfo("echo", "hello"));
                Assert.True(listener.Disposed.Wait(10000));
                Assert.Equal(new[] { "started", "Info: hello", "exited", "disposed" }, listener.Events);
                Assert.Null(ProcessRunnerWithNotification.RunningProcess);
            }
            finally
            {
                ProcessRunnerWithNotification.Unbind(listener);
            }
        }

        private class Source : IScriptSourceBase
        {
            public string ProjectFileName { get; set; }
            public IList<string> Files { get; set; } = new List<string>();
            public string ScriptFile => Files.Count > 0 ? Files[0] : null;
            public bool HasProject => !string.IsNullOrEmpty(ProjectFileName);
            public bool HasScriptFile => ScriptFile != null;
        }

        [Fact]
        public void FilePaths_ResolveAgainstSourceAndProject()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var other = Path.Combine(dir, "lib", "util.py");
            Directory.CreateDirectory(Path.GetDirectoryName(other));
            File.WriteAllText(other, "");
            var source = new Source { ProjectFileName = Path.Combine(dir, "p.pyproj"), Files = { "/x/src/main.py" } };

            Assert.Equal("/x/src/main.py", ScriptFilePathService.GetRelativeFilePath(source, "src\\main.py"));
            Assert.Equal(other, ScriptFilePathService.GetRelativeFilePath(source, "lib/util.py"));
            Assert.Equal("none.py", ScriptFilePathService.GetRelativeFilePath(source, "none.py"));
        }

        [Fact]
        public void AssemblyReferences_ResolveFromSearchPathsAndRuntime()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.Copy(typeof(ScripterCommonTests).Assembly.Location, Path.Combine(dir, "Lib.dll"));
            var resolver = new AssemblyReferenceResolver(new[] { dir });

            Assert.Equal(Path.Combine(dir, "Lib.dll"), resolver.ResolveReference("Lib"));
            Assert.Null(resolver.ResolveReference("NoSuchLib", null, false));
            var runtime = resolver.ResolveReference("System.Linq, Version=10.0.0.0");
            Assert.True(resolver.IsFrameworkAssembly(runtime));
            Assert.True(resolver.IsDotNetCoreAssembly(runtime));
        }
    }
}

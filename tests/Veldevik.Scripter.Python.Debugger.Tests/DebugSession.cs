/*
 * The debugging session the Python and IronPython debugger tests drive (compiled into both test
 * projects): the script written to a file, the debugger over it, its stops, states and output.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Veldevik.Scripter.Debugger.Tests
{
    internal sealed class DebugSession
    {
        public const string Script =
            "class Point:\n" +                 // 1
            "    def __init__(self, x, y):\n" +
            "        self.x = x\n" +
            "        self.y = y\n" +
            "\n" +                             // 5
            "def add(a, b):\n" +
            "    s = a + b\n" +                // 7
            "    return s\n" +
            "\n" +
            "p = Point(1, 2)\n" +              // 10
            "total = add(p.x, p.y)\n" +        // 11
            "print(total)\n";                  // 12

        public readonly IScriptDebuggerBase Debugger;
        public readonly BlockingCollection<ExecutionStoppedEventArgs> Stops = new BlockingCollection<ExecutionStoppedEventArgs>();
        public readonly List<DebuggerState> States = new List<DebuggerState>();
        public readonly List<string> Output = new List<string>();
        public readonly TaskCompletionSource<bool> Stopped = new TaskCompletionSource<bool>();
        public readonly string File;

        /// <param name="createDebugger">The debugger over a script run of the file.</param>
        public DebugSession(string code, string filePrefix, Func<string, IScriptDebuggerBase> createDebugger)
        {
            File = Path.Combine(Path.GetTempPath(), filePrefix + Guid.NewGuid().ToString("N") + ".py");
            System.IO.File.WriteAllText(File, code);
            Debugger = createDebugger(File);
            Debugger.ExecutionStopped += (s, e) => Stops.Add(e);
            Debugger.StateChanged += (s, e) => { lock (States) States.Add(e.NewState); };
            Debugger.LogMessageReceived += (s, e) => Output.Add(e.Message);
            Debugger.DebuggingStopped += (s, e) => Stopped.TrySetResult(true);
        }

        public ExecutionStoppedEventArgs Start(StartDebuggingOptions options)
        {
            Debugger.StartDebugging(options);
            return Next();
        }

        public ExecutionStoppedEventArgs Next()
        {
            Assert.True(Stops.TryTake(out var e, 20000), "no stop");
            return e;
        }

        public void End()
        {
            Assert.True(Stopped.Task.Wait(20000), "debugging did not stop");
            Assert.Equal(DebuggerState.None, Debugger.State);
        }
    }
}

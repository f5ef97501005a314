// What the DAP debugger tests share: the debugger on a free loopback port, its stops and its end.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Veldevik.Scripter.Debugger.Dap.Tests
{
    public abstract class DapDebuggerTests<TDebugger> : IDisposable
        where TDebugger : ScriptDebugger
    {
        protected readonly TDebugger debugger;
        protected readonly BlockingCollection<ExecutionStoppedEventArgs> stops = new BlockingCollection<ExecutionStoppedEventArgs>();
        protected readonly TaskCompletionSource<bool> stopped = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        protected DapDebuggerTests(TDebugger debugger)
        {
            this.debugger = debugger;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            debugger.ServerPortNumber = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            debugger.ExecutionStopped += (s, e) => stops.Add(e);
            debugger.DebuggingStopped += (s, e) => stopped.TrySetResult(true);
        }

        public virtual void Dispose()
        {
            if (debugger.State != DebuggerState.None)
            {
                debugger.StopDebuggingAsync().Wait();
                stopped.Task.Wait(10000);
            }
        }

        protected ExecutionStoppedEventArgs NextStop()
        {
            Assert.True(stops.TryTake(out var stop, 30000), "no stop");
            return stop;
        }
    }
}

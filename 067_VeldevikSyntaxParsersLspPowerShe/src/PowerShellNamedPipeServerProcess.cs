/*
 * Connects to a running PowerShell language server over the named pipe it reported, and exposes
 * that one duplex pipe as both the input and the output stream. StartAsync connects and completes
 * the start signal that IsRunning reads. StopAsync resets that signal, closes the pipe and
 * completes the exit signal, so a later StartAsync opens a fresh pipe.
 */
using System.IO.Pipes;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    internal class PowerShellNamedPipeServerProcess : ServerProcess
    {
        private readonly string pipeName;

        public PowerShellNamedPipeServerProcess(string pipeName, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            this.pipeName = pipeName;
        }

        public override bool IsRunning => ServerStartCompletion.Task.IsCompleted;

        public NamedPipeClientStream PipeStream { get; protected set; }

        public override System.IO.Stream InputStream => PipeStream;

        public override System.IO.Stream OutputStream => PipeStream;

        public override async Task StartAsync()
        {
            ServerExitCompletion = new TaskCompletionSource<object?>();

            PipeStream = new NamedPipeClientStream(
                ".",
                pipeName.Substring(pipeName.LastIndexOf('\\') + 1),
                PipeDirection.InOut,
                PipeOptions.Asynchronous);

            await Task.WhenAll(PipeStream.ConnectAsync());

            ServerStartCompletion.TrySetResult(null);
        }

        public override Task StopAsync()
        {
            // A fresh completion source makes IsRunning false again until the next successful
            // connect.
            ServerStartCompletion = new TaskCompletionSource<object?>();
            CloseStreams();
            ServerExitCompletion.TrySetResult(null);
            return Task.CompletedTask;
        }

        public void CloseStreams()
        {
            PipeStream?.Dispose();
            PipeStream = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseStreams();
            }

            base.Dispose(disposing);
        }
    }
}

/*
 * A running language server seen as a pair of streams: InputStream is what the client writes to
 * (the server's input), OutputStream what it reads (the server's output). StartAsync starts or
 * connects to the server; ServerStartCompletion and ServerExitCompletion tell when it is up and
 * when it has gone.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Veldevik.Syntax.Parsers.Lsp
{
    public abstract class ServerProcess : IDisposable
    {
        protected ServerProcess(ILoggerFactory loggerFactory)
        {
            LoggerFactory = loggerFactory;
            ServerStartCompletion = new TaskCompletionSource<object?>();
            ServerExitCompletion = new TaskCompletionSource<object?>();
        }

        /// <summary>
        /// Gets a value indicating whether the server is running.
        /// </summary>
        public abstract bool IsRunning { get; }

        /// <summary>
        /// Gets the stream the client writes to.
        /// </summary>
        public abstract Stream InputStream { get; }

        /// <summary>
        /// Gets the stream the client reads from.
        /// </summary>
        public abstract Stream OutputStream { get; }

        protected ILoggerFactory LoggerFactory { get; }

        protected TaskCompletionSource<object?> ServerStartCompletion { get; set; }

        protected TaskCompletionSource<object?> ServerExitCompletion { get; set; }

        public abstract Task StartAsync();

        public abstract Task StopAsync();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

/*
 * A language server started as a process that talks LSP over its standard input and output. Its
 * standard error is read and dropped so the server never blocks on a full pipe. StopAsync kills the
 * process if it has not exited.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Veldevik.Syntax.Parsers.Lsp
{
    public class StdioServerProcess : ServerProcess
    {
        private readonly ProcessStartInfo startInfo;
        private Process? process;

        public StdioServerProcess(ILoggerFactory loggerFactory, ProcessStartInfo startInfo)
            : base(loggerFactory)
        {
            this.startInfo = startInfo;
        }

        public override bool IsRunning => process != null && !process.HasExited;

        public override Stream InputStream => process!.StandardInput.BaseStream;

        public override Stream OutputStream => process!.StandardOutput.BaseStream;

        public override Task StartAsync()
        {
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            process.Exited += (s, e) => ServerExitCompletion.TrySetResult(null);
            process.ErrorDataReceived += (s, e) => { };
            process.Start();
            process.BeginErrorReadLine();
            ServerStartCompletion.TrySetResult(null);
            return Task.CompletedTask;
        }

        public override Task StopAsync()
        {
            if (process != null)
            {
                if (!process.WaitForExit(2000))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (System.InvalidOperationException)
                    {
                    }
                }

                ServerExitCompletion.TrySetResult(null);
            }

            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && process != null)
            {
                process.Dispose();
                process = null;
            }

            base.Dispose(disposing);
        }
    }
}

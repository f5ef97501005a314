/*
 * Owns one language-server session: a unique temp directory created at construction, a counter
 * that numbers successive server starts, and the started PowerShell process. StartLspServer checks
 * that powershell can be found, starts the server through the process starter and returns a
 * pipe-based ServerProcess to talk to it. Dispose kills the process, deletes the session directory
 * and disposes the logger factory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Veldevik.Common;
using Microsoft.Extensions.Logging;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    internal class PowerShellServerManager : IDisposable
    {
        private bool isDisposed;
        private Process? serverProcess;

        private LoggerFactory loggerFactory = new LoggerFactory();

        private string sessionTempDirectory;
        private int sessionId;

        public PowerShellServerManager()
        {
            sessionTempDirectory = CreateSessionTempDirectory();
        }

        public ServerProcess StartLspServer(string mainScriptFileName, string[] referencedAssemblies, IReadOnlyList<ExternalVariable> externalVariables)
        {
            // This gives a clear error up front when powershell cannot be resolved as a command,
            // instead of a failed process start.
            if (CommandLinePathResolver.TryGetFullPathForCommand(PowerShellServerProcessStarter.PowerShellCommand) == null)
            {
                throw new InvalidOperationException(
                    "Unable to find powershell executable. PowerShell is probably not installed.");
            }

            var result = PowerShellServerProcessStarter.StartServerProcess(
                mainScriptFileName,
                sessionTempDirectory,
                sessionId++,
                referencedAssemblies,
                externalVariables);
            serverProcess = result.Process;
            ChildProcessTracker.AddProcess(serverProcess);

            return new PowerShellNamedPipeServerProcess(result.PipeName, loggerFactory);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first Dispose do nothing.
            if (isDisposed)
                return;
            if (disposing)
            {
                // The process is killed before the directory is deleted because the server was
                // told to write its session details and logs there.
                KillServerProcess();
                DeleteSessionTempFiles();

                Common.Utilities.Dispose(ref loggerFactory);
            }

            isDisposed = true;
        }

        private static string CreateSessionTempDirectory()
        {
            string name = Guid.NewGuid().ToString("N");
            string rootPath = Path.Combine(Path.GetTempPath(), "Veldevik.Syntax.Parsers.Lsp.PowerShell", "Sessions", name);

            return Directory.CreateDirectory(rootPath).FullName;
        }

        private void DeleteSessionTempFiles()
        {
            Directory.Delete(sessionTempDirectory, true);
        }

        private void KillServerProcess()
        {
            if (serverProcess != null)
            {
                if (!serverProcess.HasExited)
                    serverProcess.Kill();

                Common.Utilities.Dispose(ref serverProcess!);
            }
        }
    }
}

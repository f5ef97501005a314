using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Veldevik.Scripter.Common
{
    /// <summary>
    /// Runs one process at a time (a script started without debugging) and tells every bound
    /// <see cref="IProcessRunnerNotification"/> when it starts, writes output, exits and is disposed.
    /// </summary>
    public static class ProcessRunnerWithNotification
    {
        private static readonly object SyncRoot = new object();
        private static readonly List<IProcessRunnerNotification> Listeners = new List<IProcessRunnerNotification>();
        private static Process runningProcess;

        /// <summary>
        /// Gets the process now running, or null.
        /// </summary>
        public static Process RunningProcess
        {
            get
            {
                lock (SyncRoot)
                    return runningProcess;
            }
        }

        /// <summary>
        /// Adds a listener; binding one twice has no effect.
        /// </summary>
        public static void Bind(IProcessRunnerNotification listener)
        {
            if (listener == null)
                throw new ArgumentNullException(nameof(listener));
            lock (SyncRoot)
            {
                if (!Listeners.Contains(listener))
                    Listeners.Add(listener);
            }
        }

        /// <summary>
        /// Removes a listener.
        /// </summary>
        public static void Unbind(IProcessRunnerNotification listener)
        {
            lock (SyncRoot)
                Listeners.Remove(listener);
        }

        /// <summary>
        /// Starts a process with redirected output and returns it. Output lines reach the
        /// listeners as log lines; on exit the listeners hear Exited, then Disposed.
        /// </summary>
        public static Process Run(ProcessStartInfo startInfo)
        {
            if (startInfo == null)
                throw new ArgumentNullException(nameof(startInfo));

            lock (SyncRoot)
            {
                if (runningProcess != null)
                    throw new InvalidOperationException("A process is already running.");
            }

            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            // Exited may come before the listeners heard Started; it waits until Run is done.
            var started = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null)
                    Notify(x => x.OnRunningProcessLog(process, e.Data, LogItemKind.Info));
            };
            process.ErrorDataReceived += (s, e) =>
            {
                if (e.Data != null)
                    Notify(x => x.OnRunningProcessLog(process, e.Data, LogItemKind.Error));
            };
            process.Exited += (s, e) =>
            {
                started.Wait();
                OnExited(process);
            };

            lock (SyncRoot)
                runningProcess = process;

            try
            {
                process.Start();
            }
            catch
            {
                lock (SyncRoot)
                    runningProcess = null;
                process.Dispose();
                throw;
            }

            try
            {
                Notify(x => x.OnRunningProcessStarted(process));
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            finally
            {
                started.Set();
            }

            return process;
        }

        /// <summary>
        /// Kills the running process, if any; the listeners then hear Exited and Disposed.
        /// </summary>
        public static void KillRunningProcess()
        {
            var process = RunningProcess;
            if (process == null)
                return;
            try
            {
                if (!process.HasExited)
                    process.Kill();
            }
            catch (InvalidOperationException)
            {
                // It exited in between.
            }
        }

        private static void OnExited(Process process)
        {
            // Wait for the redirected output to be read to its end, so no log line follows Exited.
            try
            {
                process.WaitForExit();
            }
            catch (InvalidOperationException)
            {
            }

            Notify(x => x.OnRunningProcessExited(process));

            lock (SyncRoot)
            {
                if (runningProcess == process)
                    runningProcess = null;
            }

            process.Dispose();
            Notify(x => x.OnRunningProcessDisposed(process));
        }

        private static void Notify(Action<IProcessRunnerNotification> action)
        {
            IProcessRunnerNotification[] listeners;
            lock (SyncRoot)
                listeners = Listeners.ToArray();
            foreach (var listener in listeners)
                action(listener);
        }
    }
}

/*
 * Keeps the server processes this host started, so that none outlives it: when the host process
 * exits, every tracked process still running is killed with the processes it started.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    internal static class ChildProcessTracker
    {
        private static readonly List<Process> Processes = new List<Process>();

        static ChildProcessTracker()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => KillAll();
        }

        public static void AddProcess(Process process)
        {
            lock (Processes)
            {
                Processes.RemoveAll(x => IsGone(x));
                Processes.Add(process);
            }
        }

        private static void KillAll()
        {
            lock (Processes)
            {
                foreach (var process in Processes)
                {
                    if (!IsGone(process))
                    {
                        try
                        {
                            process.Kill(true);
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }

                Processes.Clear();
            }
        }

        private static bool IsGone(Process process)
        {
            try
            {
                return process.HasExited;
            }
            catch (InvalidOperationException)
            {
                // Disposed by its owner.
                return true;
            }
        }
    }
}

/*
 * Finds commands on PATH and runs them, returning what they print.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Veldevik.Common
{
    public static class CommandLinePathResolver
    {
        /// <summary>
        /// Gets the full path of a command found on PATH (on Windows also with the PATHEXT extensions), or null.
        /// </summary>
        public static string TryGetFullPathForCommand(string command)
        {
            if (File.Exists(command) && Path.IsPathRooted(command))
                return command;

            string[] extensions = { string.Empty };
            if (Consts.IsWindows)
            {
                extensions = extensions.Concat((Environment.GetEnvironmentVariable("PATHEXT") ?? ".EXE;.CMD;.BAT")
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            }

            foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
                .Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (var extension in extensions)
                {
                    string path;
                    try
                    {
                        path = Path.Combine(dir.Trim('"'), command + extension);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    if (File.Exists(path))
                        return path;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs a command and waits for it; returns its output (the first line, or all lines when
        /// multiLineResult is true), or null when it cannot be started or fails.
        /// </summary>
        public static string RunShellCommandAndWaitResult(string command, string arguments, bool multiLineResult = false)
        {
            var startInfo = new ProcessStartInfo(command, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true,
            };

            try
            {
                using (var process = Process.Start(startInfo))
                {
                    process.ErrorDataReceived += (s, e) => { };
                    process.BeginErrorReadLine();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        return null;
                    if (multiLineResult)
                        return output.TrimEnd('\r', '\n');
                    using (var reader = new StringReader(output))
                        return reader.ReadLine();
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return null;
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;

using Veldevik.Scripter;

namespace Veldevik.Scripter.TypeScript
{
    // Contains general utility methods for shell command execution.
    // Commands are started directly, NOT via cmd.
    static class CommandHelper
    {
        /// <summary>
        /// Attempts to locate an executable in the PATH directories.
        /// Intended for external tools. No extension is given, for each of PATH .Split ';' we're trying out a list of executable extensions in order.
        /// If nothing found, will attempt to find the file without any extension in the same PATH directories.
        /// If still not found -- throws exception.
        /// </summary>
        /// <returns>Found path.</returns>
        public static string FindExecutableInPathDirectories(string command)
        {
            // Null means nothing matched in either pass; this wrapper turns that into an exception
            // so callers always receive a usable path.
            string result = TryFindExecutableInPathDirectories(command);
            if (result == null)
                throw new Exception("Command not found in path directories: " + command);
            return result;
        }

        public static string TryFindExecutableInPathDirectories(string command)
        {
            string paths = Environment.GetEnvironmentVariable("PATH");

            // Split on ';' only, the Windows PATH separator. An unset PATH makes this throw,
            // because GetEnvironmentVariable then returns null.
            var pathsArray = paths.Split(';');

            foreach (string path in pathsArray)
            {
                string fullPath = Path.Combine(path, command);
                // Order matters: the first directory that has any listed extension wins, and
                // inside one directory ".exe" is tried before ".bat" and the rest.
                string[] extensions = new[] { ".exe", ".com", ".bat", ".sh", ".vbs", ".vbscript", ".vbe", ".js", ".rb", ".cmd", ".cpl", ".ws", ".wsf", ".msc", ".gadget" };
                foreach (var extension in extensions)
                {
                    string fullPathWithExtension = fullPath + extension;
                    if (File.Exists(fullPathWithExtension))
                        return fullPathWithExtension;
                }
            }

            // The bare-name pass runs only after every directory failed the extension pass, so
            // "tool.exe" in a later directory beats "tool" in an earlier one.
            foreach (string path in pathsArray)
            {
                string fullPath = Path.Combine(path, command);
                if (File.Exists(fullPath))
                    return fullPath;
            }

            return null;
        }

        /// <summary>
        /// Executes a shell command synchronously and writes its output to the console.
        /// Doesn't call via cmd.
        /// </summary>
        /// <param name="fileName">Command to execute, will use PATH through FindExecutableInPathDirectories.</param>
        /// <param name="arguments">Arguments passed to the command.</param>
        public static void ExecuteCommand(string fileName, string arguments)
        {
            Console.WriteLine(fileName + " " + arguments);
            using (Process process = new Process())
            {
                process.StartInfo.FileName = FindExecutableInPathDirectories(fileName);
                process.StartInfo.Arguments = arguments;
                // Redirecting the streams requires UseShellExecute to be false, which also means no
                // cmd is involved and shell syntax in the arguments is not interpreted.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.Start();
                // Stderr is drained in the background while stdout is read, so neither pipe
                // buffer can fill up and block the child.
                var errorTask = process.StandardError.ReadToEndAsync();
                Console.WriteLine(process.StandardOutput.ReadToEnd());
                Console.WriteLine(errorTask.Result);
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Runs the action with the given directory as the current directory
        /// and restores the previous current directory afterwards.
        /// </summary>
        public static void ExecuteInDirectory(string directoryPath, Action action)
        {
            // The current directory is process-wide, so other threads see the change while the
            // action runs.
            string oldDirecory = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = directoryPath;
                action();
            }
            finally
            {
                // The previous directory is restored even if the action throws.
                Environment.CurrentDirectory = oldDirecory;
            }
        }
    }
}

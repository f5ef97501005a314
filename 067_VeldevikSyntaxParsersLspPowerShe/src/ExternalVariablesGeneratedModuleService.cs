/*
 * Writes a PowerShell script that declares each external variable with New-Variable and returns
 * the script's path, which the server process starter passes to the language server as an
 * additional module. Each call first deletes files older than a day from the shared temp folder,
 * then creates a new, uniquely named file. The file stays on disk for the server to read and is
 * removed only by a later call's cleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    internal static class ExternalVariablesGeneratedModuleService
    {
        public static string GetGeneratedCodeFile(IReadOnlyList<ExternalVariable> variables)
        {
            CleanupOldTempFiles();

            using (var file = OpenTempFile(GetTempFileName()))
            using (var writer = new StreamWriter(file))
            {
                WriteCode(writer, variables);
                return file.Name;
            }
        }

        private static string GetTempFileName()
        {
            var tempDirectory = GetTempDirectory();

            // A GUID keeps names distinct across sessions, and OpenTempFile uses CreateNew, which
            // throws rather than overwriting if a name ever repeats.
            return Path.Combine(tempDirectory, "Veldevik_ExternalVariableGeneratedModule_" + Guid.NewGuid().ToString("N") + ".ps1");
        }

        private static void CleanupOldTempFiles()
        {
            var tempDirectory = GetTempDirectory();

            var oldFilesMaxPeriod = TimeSpan.FromDays(1);
            foreach (var file in Directory.GetFiles(tempDirectory))
            {
                // Age is judged by last write time against local now: a file written 25 hours ago
                // is deleted, and one written 23 hours ago is kept.
                if (DateTime.Now - File.GetLastWriteTime(file) > oldFilesMaxPeriod)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        // If we can't delete it then fine,
                        // we'll have to leave the file.
                    }
                }
            }
        }

        private static string GetTempDirectory()
        {
            var tempDirectory = Path.Combine(Path.GetTempPath(), "Veldevik/PythonParser_LSP/ExternalVariablesGeneratedModules");

            if (!Directory.Exists(tempDirectory))
            {
                Directory.CreateDirectory(tempDirectory);
            }

            return tempDirectory;
        }

        private static void WriteCode(StreamWriter writer, IReadOnlyList<ExternalVariable> variables)
        {
            foreach (var variable in variables)
            {
                // Quotes are doubled because the name sits in a single-quoted PowerShell string,
                // so a'b is written as 'a''b'.
                writer.WriteLine($"New-Variable -Name '{variable.Name.Replace("'", "''")}'");
            }
        }

        private static FileStream OpenTempFile(string path)
        {
            return new FileStream(
                path,
                FileMode.CreateNew,
                FileAccess.Write);
        }
    }
}

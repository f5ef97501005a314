namespace Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.Compilation
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Veldevik.Common;

    /// <summary>
    /// Compiles C++ source files into a debuggable executable with Visual C++.
    /// </summary>
    public static class VisualStudioFilesCompiler
    {
        /// <summary>
        /// Compiles the files with debug information and no optimisation into
        /// <paramref name="outputPath"/>; the compiler's messages are the failure's text.
        /// </summary>
        public static Result Compile(IEnumerable<string> files, string outputPath, VisualStudioInstallation installation)
        {
            var sources = files.ToArray();
            if (sources.Length == 0)
                return Result.Fail("No C++ source files to compile.");

            var outputDirectory = Path.GetDirectoryName(Path.GetFullPath(outputPath));
            Directory.CreateDirectory(outputDirectory);

            var arguments = $"-nologo -Zi -Od -EHsc \"-Fe{outputPath}\" " + string.Join(" ", sources.Select(x => "\"" + x + "\""));

            // Where the installation has its environment script (a real Visual Studio), the compiler
            // runs after it in one shell, so it finds its headers and libraries.
            var startInfo = File.Exists(installation.EnvironmentScriptPath)
                ? new ProcessStartInfo("cmd.exe", $"/s /c \"\"{installation.EnvironmentScriptPath}\" >nul && \"{installation.CompilerPath}\" {arguments}\"")
                : new ProcessStartInfo(installation.CompilerPath, arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.WorkingDirectory = outputDirectory;

            var output = new StringBuilder();
            using (var process = new Process { StartInfo = startInfo })
            {
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();

                return process.ExitCode == 0 && File.Exists(outputPath)
                    ? Result.Ok()
                    : Result.Fail(output.ToString().Trim());
            }
        }
    }
}

#nullable enable

using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Veldevik.Common.Python.Deployment
{
    /// <summary>
    /// Checks and completes an existing Python installation: pip and modules installed through it.
    /// </summary>
    public class PythonInstaller
    {
        private string? existingPythonHome;

        /// <summary>
        /// Gets or sets the home directory of an installed Python (the folder holding its executable);
        /// reads null when that folder holds no Python executable.
        /// </summary>
        public string? ExistingPythonHome
        {
            get => existingPythonHome != null && File.Exists(PythonExecutable) ? existingPythonHome : null;
            set => existingPythonHome = value;
        }

        private string PythonExecutable => Path.Combine(existingPythonHome!, CodeEnvironment.PythonNameAndExt);

        /// <summary>
        /// The embeddable distribution is recognised by its "._pth" path file beside the executable.
        /// </summary>
        public bool IsEmbeddedDistribution()
        {
            return Directory.GetFiles(ExistingPythonHome!, "python*._pth").Any();
        }

        public bool IsPipInstalled()
        {
            return RunPython("-m pip --version") == 0;
        }

        public bool IsModuleInstalled(string moduleName)
        {
            return RunPython($"-c \"import {moduleName}\"") == 0;
        }

        /// <summary>
        /// Installs pip with the interpreter's own ensurepip when it is missing.
        /// </summary>
        public Task<bool> TryInstallPip()
        {
            return Task.Run(() => IsPipInstalled() || RunPython("-m ensurepip --upgrade") == 0);
        }

        public Task<bool> PipInstallModule(string moduleName)
        {
            return Task.Run(() => RunPython($"-m pip install {moduleName}") == 0);
        }

        private int RunPython(string arguments)
        {
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = PythonExecutable,
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            })!;
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}

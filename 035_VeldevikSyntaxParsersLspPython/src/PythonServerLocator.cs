/*
 * Finds the Python language server executable for the two supported deployment modes and turns it
 * into a ProcessStartInfo. System mode resolves python (outside Windows pylsp) from PATH and takes
 * its directory. Application-defined mode uses the configured directory once it is confirmed to contain
 * python.exe (python3 outside Windows). In both modes GetPylsPath appends Scripts\pyls.exe (outside
 * Windows the pylsp script beside python), and GetProcessStartInfo starts that file from its own
 * folder. Every missing file ends in a FileNotFoundException with a
 * formatted message, and embedded deployment always throws.
 */
using Veldevik.Common;
using Veldevik.Syntax.Parsers.Lsp.Python.Resources;
using System;
using System.Diagnostics;
using System.IO;

namespace Veldevik.Syntax.Parsers.Lsp.Python
{
    /// <inheritdoc/>
    public class PythonServerLocator : ServerLocator
    {
        /// <inheritdoc/>
        protected override ProcessStartInfo DeployEmbeddedServer(string targetDirectory)
        {
            // Always throws, so this locator serves only system and application-defined servers.
            throw new NotSupportedException(ErrorMessages.EmbeddedDeploymentNotSupported);
        }

        /// <inheritdoc/>
        protected override ProcessStartInfo LocateSystemServer()
        {
            // Throws if python is not on PATH or if pyls.exe is missing from the Scripts folder
            // next to it.
            return GetProcessStartInfo(GetPylsPath(GetSystemPathPythonDirectory()));
        }

        /// <inheritdoc/>
        protected override ProcessStartInfo LocateApplicationDefinedServer(
            string applicationDefinedServerDirectory)
        {
            return GetProcessStartInfo(GetPylsPath(applicationDefinedServerDirectory));
        }

        /// <inheritdoc/>
        protected override string ValidateApplicationDefinedServerDirectory(string path)
        {
            // The base check runs first, and the python.exe test is made on the path it returns.
            path = base.ValidateApplicationDefinedServerDirectory(path);

            if (!File.Exists(Path.Combine(path, Consts.IsWindows ? "python.exe" : "python3")))
            {
                throw new FileNotFoundException(
                    string.Format(
                        ErrorMessages.InvalidApplicationDefinedPythonDirectory,
                        path,
                        ServerDeploymentMode.ApplicationDefined,
                        nameof(ServerDeploymentOptions.ApplicationDefinedServerDirectory)));
            }

            return path;
        }

        /// <summary>
        /// Gets a start info for giving Python Language Server file.
        /// </summary>
        /// <param name="fileName">A file to start with.</param>
        /// <returns>A <see cref="ProcessStartInfo"/> instance.</returns>
        protected virtual ProcessStartInfo GetProcessStartInfo(string fileName)
        {
            // The working directory is the executable's folder; for a path ending in
            // Scripts\pyls.exe it is that Scripts folder.
            return new ProcessStartInfo(fileName)
            {
                WorkingDirectory = Path.GetDirectoryName(fileName)
            };
        }

        private static string GetSystemPathPythonDirectory()
        {
            // Outside Windows the pylsp script on PATH gives the directory (python on PATH may be
            // another installation, such as a pyenv shim, that has no language server).
            var pythonPath = CommandLinePathResolver.TryGetFullPathForCommand(Consts.IsWindows ? "python" : "pylsp");

            // A null result and a path to a file that does not exist are treated the same way.
            if (pythonPath == null || !File.Exists(pythonPath))
            {
                throw new FileNotFoundException(
                    string.Format(
                        ErrorMessages.PythonNotFoundInSystemPath,
                        ServerDeploymentMode.System));
            }

            return Path.GetDirectoryName(pythonPath);
        }

        private static string GetPylsPath(string pythonDirectory)
        {
            // Example: a directory D:\Py gives D:\Py\Scripts\pyls.exe.
            var result = Path.Combine(pythonDirectory, Consts.IsWindows ? @"Scripts\pyls.exe" : "pylsp");
            // The message names the Scripts folder, not the full path of the file.
            if (!File.Exists(result))
            {
                throw new FileNotFoundException(
                    string.Format(
                        ErrorMessages.PylsNotFound,
                        Path.GetDirectoryName(result)));
            }

            return result;
        }
    }
}

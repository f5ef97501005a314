namespace Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.Compilation
{
    using System;
    using System.IO;
    using System.Linq;
    using Veldevik.Common;

    /// <summary>
    /// Finds Visual Studio installations with Visual C++ under "&lt;root&gt;\&lt;year&gt;\&lt;edition&gt;".
    /// </summary>
    public static class VisualStudioInstallationLocator
    {
        /// <summary>
        /// Gets or sets the folder holding the installations; null means
        /// "%ProgramFiles%\Microsoft Visual Studio".
        /// </summary>
        public static string InstallationsRoot { get; set; }

        /// <summary>
        /// Returns the installation of the latest year whose Visual C++ tools have a compiler, with its
        /// latest tools version.
        /// </summary>
        public static Result<VisualStudioInstallation> GetLatestVisualCppInstallation()
        {
            var root = InstallationsRoot
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft Visual Studio");
            if (!Directory.Exists(root))
                return Result.Fail<VisualStudioInstallation>($"Visual Studio is not installed ({root} not found).");

            var installation = Directory.GetDirectories(root)
                .SelectMany(Directory.GetDirectories)
                .SelectMany(path => GetToolsVersions(path).Select(version => new VisualStudioInstallation(path, version)))
                .Where(x => File.Exists(x.CompilerPath))
                .OrderByDescending(x => ToVersion(Path.GetFileName(Path.GetDirectoryName(x.InstallationPath))))
                .ThenByDescending(x => ToVersion(x.VcToolsVersion))
                .FirstOrDefault();

            return installation == null
                ? Result.Fail<VisualStudioInstallation>($"Visual C++ is not installed in any Visual Studio under {root}.")
                : Result.Ok(installation);
        }

        private static string[] GetToolsVersions(string installationPath)
        {
            var toolsPath = Path.Combine(installationPath, "VC", "Tools", "MSVC");
            return Directory.Exists(toolsPath) ? Directory.GetDirectories(toolsPath).Select(Path.GetFileName).ToArray() : new string[0];
        }

        private static Version ToVersion(string text)
        {
            return Version.TryParse(text, out var version) ? version
                : int.TryParse(text, out var year) ? new Version(year, 0) : new Version(0, 0);
        }
    }
}

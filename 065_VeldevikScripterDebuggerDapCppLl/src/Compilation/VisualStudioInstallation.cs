namespace Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.Compilation
{
    using System.IO;

    /// <summary>
    /// One Visual Studio installation with its Visual C++ tools of one version.
    /// </summary>
    public class VisualStudioInstallation
    {
        public VisualStudioInstallation(string installationPath, string vcToolsVersion)
        {
            InstallationPath = installationPath;
            VcToolsVersion = vcToolsVersion;
        }

        /// <summary>
        /// Gets the installation folder, such as "...\Microsoft Visual Studio\2022\Community".
        /// </summary>
        public string InstallationPath { get; }

        /// <summary>
        /// Gets the version of the Visual C++ tools, such as "14.38.33130".
        /// </summary>
        public string VcToolsVersion { get; }

        /// <summary>
        /// Gets the 64-bit compiler (cl.exe) of the tools.
        /// </summary>
        public string CompilerPath =>
            Path.Combine(InstallationPath, "VC", "Tools", "MSVC", VcToolsVersion, "bin", "Hostx64", "x64", "cl.exe");

        /// <summary>
        /// Gets the script that sets up the compiler's environment (include and library paths).
        /// </summary>
        public string EnvironmentScriptPath =>
            Path.Combine(InstallationPath, "VC", "Auxiliary", "Build", "vcvars64.bat");
    }
}

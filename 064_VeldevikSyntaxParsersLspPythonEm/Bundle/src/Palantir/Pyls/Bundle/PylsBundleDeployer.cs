/*
 * Deploys the pyls Python language server bundle (embedded zip) into a folder named after the
 * assembly and its informational version, under the given root or the temporary folder, as 047's
 * and 062's deployers do; MainScriptFileName is the server executable inside it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Veldevik.Lsp.Servers.Bundles.Common;

namespace Veldevik.Lsp.Servers.Palantir.Pyls.Bundle
{
    /// <summary>
    /// Deploys the server bundle to a local folder.
    /// </summary>
    public static class PylsBundleDeployer
    {
        /// <summary>
        /// Creates the server deployment in a local folder.
        /// </summary>
        /// <param name="customDeploymentRootDirectory">The deployment root directory; the temporary directory when null.</param>
        /// <param name="progress">An optional progress object receiving the deployment completion.</param>
        /// <returns>The result of the deployment.</returns>
        public static Result Deploy(string customDeploymentRootDirectory = null, IProgress<double> progress = null)
        {
            string targetDirectory = GetTargetDirectory(customDeploymentRootDirectory);
            Assembly assembly = typeof(PylsBundleDeployer).Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".Payload.Pyls.zip"))
            {
                BundleDeploymentService.Deploy(stream, targetDirectory, progress);
            }

            var mainScriptFileName = Path.Combine(targetDirectory, Path.DirectorySeparatorChar == '\\' ? "pyls.exe" : "pyls");
            if (!File.Exists(mainScriptFileName))
                throw new Exception($"Unable to locate file: {mainScriptFileName}");
#if NET
            // The archive keeps no file modes: outside Windows the server script is made executable.
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(mainScriptFileName, File.GetUnixFileMode(mainScriptFileName) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
#endif

            return new Result(targetDirectory, mainScriptFileName);
        }

        /// <summary>
        /// Determines whether the bundle is already deployed to its target local directory.
        /// </summary>
        public static bool IsDeployed(string customDeploymentRootDirectory = null) =>
            BundleDeploymentService.IsDeployed(GetTargetDirectory(customDeploymentRootDirectory));

        private static string GetTargetDirectory(string customDeploymentRootDirectory)
        {
            var rootDeploymentDirectory = customDeploymentRootDirectory ?? Path.GetTempPath();
            var assembly = typeof(PylsBundleDeployer).Assembly;
            string informationalVersion = assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                .Cast<AssemblyInformationalVersionAttribute>()
                .Single().InformationalVersion;
            return Path.Combine(rootDeploymentDirectory, assembly.GetName().Name, informationalVersion);
        }

        /// <summary>
        /// The result of the deployment.
        /// </summary>
        public class Result
        {
            public Result(string bundlePath, string mainScriptFileName)
            {
                BundlePath = bundlePath;
                MainScriptFileName = mainScriptFileName;
            }

            /// <summary>
            /// The path of the deployed bundle.
            /// </summary>
            public string BundlePath { get; }

            /// <summary>
            /// The path of the server executable.
            /// </summary>
            public string MainScriptFileName { get; }
        }
    }
}

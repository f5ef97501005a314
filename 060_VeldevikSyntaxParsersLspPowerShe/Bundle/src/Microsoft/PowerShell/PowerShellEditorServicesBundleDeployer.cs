/*
 * Deploys the PowerShell Editor Services bundle (embedded zip) into a folder named after the
 * assembly and its informational version, under the given root or the temporary folder, as 047's
 * and 062's deployers do; MainScriptFileName is the bundle's start script, which PowerShell runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Veldevik.Lsp.Servers.Bundles.Common;

namespace Veldevik.Lsp.Servers.Microsoft.PowerShell
{
    /// <summary>
    /// Deploys the server bundle to a local folder.
    /// </summary>
    public static class PowerShellEditorServicesBundleDeployer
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
            Assembly assembly = typeof(PowerShellEditorServicesBundleDeployer).Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".Payload.PowerShellEditorServices.zip"))
            {
                BundleDeploymentService.Deploy(stream, targetDirectory, progress);
            }

            var mainScriptFileName = Path.Combine(targetDirectory, "PowerShellEditorServices", "PowerShellEditorServices", "Start-EditorServices.ps1");
            if (!File.Exists(mainScriptFileName))
                throw new Exception($"Unable to locate file: {mainScriptFileName}");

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
            var assembly = typeof(PowerShellEditorServicesBundleDeployer).Assembly;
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
            /// The path of the bundle's start script.
            /// </summary>
            public string MainScriptFileName { get; }
        }
    }
}

/*
 * Deploys the Eclipse JDT language server bundle (embedded zip) into a folder named after the
 * assembly and its informational version, under the given root or the temporary folder, as 047's
 * and 062's deployers do; the bundle path is the folder the Java locator starts the server in.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Veldevik.Lsp.Servers.Bundles.Common;

namespace Veldevik.Lsp.Servers.Eclipse.Jdt.Bundle
{
    /// <summary>
    /// Deploys the server bundle to a local folder.
    /// </summary>
    public static class EclipseJdtBundleDeployer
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
            Assembly assembly = typeof(EclipseJdtBundleDeployer).Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".Payload.EclipseJdt.zip"))
            {
                BundleDeploymentService.Deploy(stream, targetDirectory, progress);
            }

            return new Result(targetDirectory);
        }

        /// <summary>
        /// Determines whether the bundle is already deployed to its target local directory.
        /// </summary>
        public static bool IsDeployed(string customDeploymentRootDirectory = null) =>
            BundleDeploymentService.IsDeployed(GetTargetDirectory(customDeploymentRootDirectory));

        private static string GetTargetDirectory(string customDeploymentRootDirectory)
        {
            var rootDeploymentDirectory = customDeploymentRootDirectory ?? Path.GetTempPath();
            var assembly = typeof(EclipseJdtBundleDeployer).Assembly;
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
            public Result(string bundlePath)
            {
                BundlePath = bundlePath;
            }

            /// <summary>
            /// The path of the deployed bundle.
            /// </summary>
            public string BundlePath { get; }
        }
    }
}

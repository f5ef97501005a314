/*
 * Unpacks the embedded server archive into a folder named after the assembly and its informational
 * version, under either a root the caller chooses or the temporary folder. Deploy opens the
 * embedded resource and hands it to the shared deployment service, which skips extraction if a
 * completed deployment is already there. It then returns the folder and the path of the jar inside
 * it. IsDeployed computes the folder in the same way, so both methods look in the same place.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Veldevik.Lsp.Servers.Bundles.Common;

#nullable enable

namespace Veldevik.Lsp.Servers.Eclipse.Lemminx.Bundle
{
    /// <summary>
    /// Deploys the server bundle to a local folder.
    /// </summary>
    public static class EclipseLemminxBundleDeployer
    {
        /// <summary>
        /// Creates the server deployment in a local folder.
        /// </summary>
        /// <param name="customDeploymentRootDirectory">If you specify a value here,
        /// then it will be used as the deployment
        /// root directory, instead of the temporary directory.</param>
        /// <param name="progress">An optional progress object
        /// to publish deployment percent completion updates.</param>
        /// <returns>The result of the deployment.</returns>
        public static Result Deploy(
            string? customDeploymentRootDirectory = null, IProgress<double>? progress = null)
        {
            string targetDirectory = GetTargetDirectory(customDeploymentRootDirectory);
            Assembly assembly = typeof(EclipseLemminxBundleDeployer).Assembly;
            // The resource name is the assembly name plus a fixed suffix. The stream is disposed
            // whether or not extraction actually ran.
            using (Stream? stream = assembly.GetManifestResourceStream(
                assembly.GetName().Name + ".Payload.EclipseLemminx.zip"))
            {
                BundleDeploymentService.Deploy(stream!, targetDirectory, progress);
            }
            // The paths are returned even when extraction was skipped because the bundle was
            // already there.
            string bundlePath = GetBundlePath(targetDirectory);
            return new Result(
                bundlePath: bundlePath,
                jarFilePath: Path.Combine(bundlePath, "org.eclipse.lemminx-0.16.2-uber.jar"));
        }

        /// <summary>
        /// Determines whether the bundle is already deployed to its target
        /// local directory.
        /// </summary>
        /// <returns>Whether the bundle is already deployed.</returns>
        public static bool IsDeployed(string? customDeploymentRootDirectory = null) =>
            BundleDeploymentService.IsDeployed(GetTargetDirectory(customDeploymentRootDirectory));

        /// <summary>
        /// Returns the directory unchanged because the archive is extracted directly into the
        /// target folder.
        /// </summary>
        private static string GetBundlePath(string deployDirectory) => deployDirectory;

        private static string GetTargetDirectory(string? customDeploymentRootDirectory)
        {
            var rootDeploymentDirectory = customDeploymentRootDirectory ?? Path.GetTempPath();
            var assembly = typeof(EclipseLemminxBundleDeployer).Assembly;
            // Single throws if the attribute is missing or appears more than once. Putting the
            // version in the path gives each build its own folder, so a different assembly version
            // never reuses another's extraction.
            string informationalVersion =
                assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                .Cast<AssemblyInformationalVersionAttribute>()
                .Single().InformationalVersion;
            // For root R, assembly name A and version V, this gives R/A/V.
            return Path.Combine(rootDeploymentDirectory, assembly.GetName().Name, informationalVersion);
        }

        /// <summary>
        /// The result of the deployment.
        /// </summary>
        public class Result
        {
            public Result(string bundlePath, string jarFilePath)
            {
                BundlePath = bundlePath;
                JarFilePath = jarFilePath;
            }

            /// <summary>
            /// The path of the deployed bundle.
            /// </summary>
            public string BundlePath { get; }

            /// <summary>
            /// The path of the JAR entry point of the bundle deployment.
            /// </summary>
            public string JarFilePath { get; }
        }
    }
}

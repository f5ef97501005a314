/*
 * Finds the zip archive embedded as a manifest resource in this assembly and has the shared
 * deployment service extract it into a folder named after the assembly and its informational
 * version. It then returns that folder together with the path to the executable inside it. A
 * custom root replaces the temp folder, and IsDeployed resolves the same folder to check for the
 * completion marker.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Veldevik.Lsp.Servers.Bundles.Common;

namespace Veldevik.Lsp.Servers.Llvm.Clangd.Bundle
{
    public static class ClangdBundleDeployer
    {
        /// <summary>
        ///     Deploys the bundle to the specified deployment target directory.
        /// </summary>
        /// <param name="customDeploymentRootDirectory">
        ///     The directory where the bundle should be deployed to.
        /// </param>
        /// <param name="progress">
        ///     A callback to report ratio of extracted files.
        /// </param>
        /// <returns>
        ///     The result of the deployment process.
        /// </returns>
        public static Result Deploy(
            string customDeploymentRootDirectory = null,
            IProgress<double> progress = null)
        {
            var targetDirectory = GetTargetDirectory(customDeploymentRootDirectory);

            var assembly = typeof(ClangdBundleDeployer).Assembly;
            // The resource name is the assembly name followed by .Payload.Clangd.zip; the stream
            // is disposed once extraction ends or is skipped.
            using (var archiveStream = assembly
                .GetManifestResourceStream(assembly.GetName().Name + ".Payload.Clangd.zip"))
            {
                BundleDeploymentService.Deploy(
                    archiveStream,
                    targetDirectory,
                    progress);
            }

            var bundlePath = GetBundlePath(targetDirectory);

            var mainScriptFileName = GetMainScriptFileName(bundlePath);

            // Checked on every call, including when extraction was skipped, so a folder that has a
            // marker but no executable still fails here.
            if (!File.Exists(mainScriptFileName))
            {
                throw new Exception(
                    $"Unable to locate file: {mainScriptFileName}");
            }

            return new Result(bundlePath, mainScriptFileName);
        }

        /// <summary>
        ///     Indicates whether the bundle was successfully deployed to its
        ///     default location.
        /// </summary>
        /// <returns>
        ///     Whether the bundle was successfully deployed to its
        ///     default location.
        /// </returns>
        public static bool IsDeployed(string customDeploymentRootDirectory = null)
        {
            return BundleDeploymentService
                .IsDeployed(GetTargetDirectory(customDeploymentRootDirectory));
        }

        /// <summary>
        /// Returns the deployment folder unchanged, so the executable is expected at the root of
        /// the archive.
        /// </summary>
        private static string GetBundlePath(string deployDirectory)
        {
            return deployDirectory;
        }

        private static string GetMainScriptFileName(string bundlePath)
        {
            return Path.Combine(bundlePath, "Clangd.exe");
        }

        /// <summary>
        /// With no custom root, an assembly named A and informational version V, the result is the
        /// temp path combined with A and V; Single throws if the attribute is absent. Because the
        /// version is part of the path, each library version extracts into its own folder.
        /// </summary>
        private static string GetTargetDirectory(
            string customDeploymentRootDirectory)
        {
            var deploymentRootDirectory = customDeploymentRootDirectory
                ?? Path.GetTempPath();

            var assembly = typeof(ClangdBundleDeployer).Assembly;

            var version = assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                .Cast<AssemblyInformationalVersionAttribute>()
                .Single()
                .InformationalVersion;

            return Path.Combine(
                deploymentRootDirectory,
                assembly.GetName().Name,
                version);
        }

        public class Result
        {
            public Result(string bundlePath, string mainScriptFileName)
            {
                BundlePath = bundlePath;
                MainScriptFileName = mainScriptFileName;
            }

            public string BundlePath { get; }

            public string MainScriptFileName { get; }
        }
    }
}

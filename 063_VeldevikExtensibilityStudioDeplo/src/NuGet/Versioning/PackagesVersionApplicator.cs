/*
 * Gives callers the operations for stamping a package version into files. Each call asks the agent
 * provider for the agent that matches the file type and hands the work to it. PackagesVersion
 * wraps the System.Version to stamp.
 */
using System;
using System.Diagnostics;
using System.IO;
using Veldevik.ExtensibilityStudio.Deployment.Files;
using Veldevik.ExtensibilityStudio.Deployment.Files.Transactions;
using Veldevik.ExtensibilityStudio.Deployment.NuGet.Versioning.Agents;
using Veldevik.ExtensibilityStudio.Deployment.Utilities;
using Version = System.Version;

namespace Veldevik.ExtensibilityStudio.Deployment.NuGet.Versioning
{
    public class PackagesVersionApplicator
    {
        private readonly VersionApplicatorAgentProvider agentProvider = new VersionApplicatorAgentProvider();

        /// <summary>
        /// Throws, through GetAgent, for a file no agent supports.
        /// </summary>
        public void ApplyVersion(ITransactionalFileManager transactionalFileManager, FileInfo referencingFile, 
            PackagesVersion packagesVersion)
        {
            var agent = agentProvider.GetAgent(referencingFile);
            agent.ApplyVersion(transactionalFileManager, referencingFile, packagesVersion);
        }

        /// <summary>
        /// Returns false for an unsupported file instead of throwing, so checking first screens out
        /// files that ApplyVersion would reject.
        /// </summary>
        public bool IsFileChangedByApplyingVersion(FileInfo file, PackagesVersion packagesVersion)
        {
           var agent = agentProvider.TryGetAgent(file);
           if (agent == null)
               return false;

           return agent.IsFileChangedByApplyingVersion(file, packagesVersion);
        }
    }

    [DebuggerDisplay("{" + nameof(Version) + "}")]
    public class PackagesVersion
    {
        /// <summary>
        /// NuspecFileAgent writes Version.ToString(3), so a version stamped into .nuspec files
        /// needs at least three parts.
        /// </summary>
        public PackagesVersion(Version version)
        {
            Version = version;
        }

        public Version Version { get; }
    }
}

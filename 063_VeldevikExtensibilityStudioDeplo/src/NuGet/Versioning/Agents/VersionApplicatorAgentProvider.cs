/*
 * Picks the version agent for a file by taking the first agent in a fixed list whose
 * IsFileSupported accepts it. The list holds only a NuspecFileAgent. TryGetAgent returns null when
 * no agent fits, and GetAgent throws in that case.
 */
using System;
using System.IO;
using System.Linq;

namespace Veldevik.ExtensibilityStudio.Deployment.NuGet.Versioning.Agents
{
    internal class VersionApplicatorAgentProvider
    {
        private readonly VersionApplicatorAgent[] availableAgents;

        public VersionApplicatorAgentProvider()
        {
            // Order matters here, because the earlier agent wins when several accept the same
            // file.
            availableAgents = new VersionApplicatorAgent[]
            {
                new NuspecFileAgent()
            };
        }

        public VersionApplicatorAgent GetAgent(FileInfo file)
        {
            var agent = TryGetAgent(file);
            if (agent == null)
                throw new Exception("Cannot get VersionApplicatorAgent for file: " + file.FullName);

            return agent;
        }

        public VersionApplicatorAgent TryGetAgent(FileInfo file)
        {
            return availableAgents.FirstOrDefault(x => x.IsFileSupported(file));
        }

    }
}

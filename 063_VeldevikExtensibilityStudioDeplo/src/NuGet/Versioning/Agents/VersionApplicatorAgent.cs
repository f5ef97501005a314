/*
 * Base for agents that stamp a package version into one kind of file. A subclass says which files
 * it supports and how to change one line. Both public methods pass that line function to
 * TextFileRewriter: one writes through the transactional file manager, and the other only reports
 * whether anything would change.
 */
using System.IO;
using Veldevik.ExtensibilityStudio.Deployment.Files;
using Veldevik.ExtensibilityStudio.Deployment.Files.Transactions;

namespace Veldevik.ExtensibilityStudio.Deployment.NuGet.Versioning.Agents
{
    internal abstract class VersionApplicatorAgent
    {
        public abstract bool IsFileSupported(FileInfo filePath);
        protected abstract string ProcessLine(string line, PackagesVersion packagesVersion);

        public virtual void ApplyVersion(ITransactionalFileManager transactionalFileManager, FileInfo file, PackagesVersion packagesVersion)
        {
            TextFileRewriter.Rewrite(transactionalFileManager, file, x => ProcessLine(x, packagesVersion));
        }

        public virtual bool IsFileChangedByApplyingVersion(FileInfo file, PackagesVersion packagesVersion)
        {
            return TextFileRewriter.CheckRewriteCouldMakeChanges(file, x => ProcessLine(x, packagesVersion));
        }
    }
}

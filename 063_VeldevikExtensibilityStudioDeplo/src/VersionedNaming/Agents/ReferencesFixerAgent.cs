/*
 * Base for agents that rewrite references to versioned assemblies in one kind of file. A subclass
 * says which files it handles and how to change one line, and it receives the
 * VersionedNameProvider through the constructor. FixReferences writes the result through the
 * transactional file manager by way of TextFileRewriter. CheckFileContainsFixableReferences runs
 * the same line function only to report whether any line would change.
 */
using System.IO;
using Veldevik.ExtensibilityStudio.Deployment.Files;
using Veldevik.ExtensibilityStudio.Deployment.Files.Transactions;

namespace Veldevik.ExtensibilityStudio.Deployment.VersionedNaming.Agents
{
    internal abstract class ReferencesFixerAgent
    {
        public abstract bool IsFileSupported(FileInfo filePath);
        protected abstract string ProcessLine(string line, VersionedAssemblies versionedAssemblies,
            AssemblyReferencesFixerOptions options);

        protected ReferencesFixerAgent(VersionedNameProvider versionedNameProvider)
        {
            this.VersionedNameProvider = versionedNameProvider;
        }

        protected VersionedNameProvider VersionedNameProvider { get; }


        public virtual void FixReferences(ITransactionalFileManager transactionalFileManager, FileInfo file,
            VersionedAssemblies versionedAssemblies, AssemblyReferencesFixerOptions options)
        {
            TextFileRewriter.Rewrite(transactionalFileManager, file, x => ProcessLine(x, versionedAssemblies, options));
        }

        /// <summary>
        /// The check uses the same ProcessLine as FixReferences, so its answer matches what a
        /// rewrite would do with the same arguments.
        /// </summary>
        public virtual bool CheckFileContainsFixableReferences(FileInfo file,
            VersionedAssemblies versionedAssemblies, AssemblyReferencesFixerOptions options)
        {
            return TextFileRewriter.CheckRewriteCouldMakeChanges(file, x => ProcessLine(x, versionedAssemblies, options));
        }
    }
}

/*
 * A Roslyn workspace the parsers of one language share: a root project plus projects opened by
 * name, their code files, assembly and project references, conditional symbols, imported
 * namespaces and options. A null project id means the root project.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents a Roslyn solution used by parsers.
    /// </summary>
    public interface IRoslynSolution
    {
        /// <summary>Gets the workspace holding the solution.</summary>
        Workspace Workspace { get; }

        /// <summary>Gets the Roslyn language name (LanguageNames.CSharp or LanguageNames.VisualBasic).</summary>
        string Language { get; }

        /// <summary>Gets whether code files are parsed as scripts.</summary>
        bool IsScript { get; }

        /// <summary>Gets the id of the root project.</summary>
        ProjectId ProjectId { get; }

        /// <summary>Gets or sets the folders scripts' #load directives are resolved in.</summary>
        string[] ScriptSearchPaths { get; set; }

        Project GetProject(string projectName);

        Project GetProject(ProjectId projectId);

        ProjectId AddProject(string projectName, string projectPath);

        bool RemoveProject(ProjectId projectId);

        void SetProjectConditionals(string[] conditionals, ProjectId projectId);

        void SetProjectOptions(string[] options, ProjectId projectId);

        void RegisterCodeFiles(string[] files, ProjectId projectId);

        void UnregisterCodeFiles(string[] files, ProjectId projectId);

        Document RegisterCode(string fileName, string text, ProjectId projectId);

        void ReplaceCodeFile(string fileName, string text, ProjectId projectId);

        Document FindDocument(string fileName, ProjectId projectId);

        Document UpdateDocument(DocumentId documentId, SourceText text);

        void RemoveDocument(DocumentId documentId);

        IRoslynSolution WithDefaultAssemblies(TechnologyEnvironment technology, bool keepExisting, ProjectId projectId, TargetFramework targetFramework);

        bool RegisterAssembly(string reference, ProjectId projectId);

        void RegisterAssemblies(string[] references, ProjectId projectId, TargetFramework targetFramework = null);

        void UnregisterAssemblies(string[] references, ProjectId projectId);

        void AddImageReference(byte[] image, ProjectId projectId);

        void RegisterProjectReferences(string[] projectReferences, ProjectId projectId);

        void UnregisterProjectReferences(string[] projectReferences, ProjectId projectId);

        void RegisterNamespaces(string[] namespaces, ProjectId projectId, string rootNamespace);
    }
}

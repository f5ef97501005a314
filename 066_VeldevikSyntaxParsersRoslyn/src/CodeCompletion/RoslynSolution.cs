/*
 * The shared part of CsSolution and VbSolution: an AdhocWorkspace (Roslyn's MEF host with the
 * Workspaces and Features services) holding a root project and the projects opened by name.
 * Every change builds a new Roslyn Solution from the current one and applies it under a lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;
using Veldevik.Common.DotNet.DefaultAssemblies;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Base of the Roslyn solutions.
    /// </summary>
    public abstract class RoslynSolution : IRoslynSolution
    {
        private static readonly ConcurrentDictionary<string, MetadataReference> FileReferences = new ConcurrentDictionary<string, MetadataReference>(StringComparer.OrdinalIgnoreCase);
        private readonly object sync = new object();
        private readonly AdhocWorkspace workspace;
        private string[] scriptSearchPaths = new string[0];

        protected RoslynSolution(string language, bool isScript)
        {
            Language = language;
            IsScript = isScript;
            workspace = new AdhocWorkspace(MefHostServices.DefaultHost);
            ProjectId = AddProject(isScript ? "Script" : "Project", null);
            WithDefaultAssemblies(TechnologyEnvironment.System, false, ProjectId, null);
        }

        public Workspace Workspace => workspace;

        public string Language { get; }

        public bool IsScript { get; }

        public ProjectId ProjectId { get; }

        /// <summary>Gets the file extension of the language's code files.</summary>
        public abstract string DefaultExtension { get; }

        public string[] ScriptSearchPaths
        {
            get
            {
                return scriptSearchPaths;
            }

            set
            {
                scriptSearchPaths = value ?? new string[0];
                var resolver = new SourceFileResolver(scriptSearchPaths, scriptSearchPaths.FirstOrDefault());
                Change(s =>
                {
                    foreach (var project in s.Projects.ToArray())
                        s = s.WithProjectCompilationOptions(project.Id, project.CompilationOptions.WithSourceReferenceResolver(resolver));
                    return s;
                });
            }
        }

        public Project GetProject(string projectName)
        {
            return workspace.CurrentSolution.Projects.FirstOrDefault(x => string.Equals(x.Name, projectName, StringComparison.OrdinalIgnoreCase));
        }

        public Project GetProject(ProjectId projectId)
        {
            return workspace.CurrentSolution.GetProject(projectId ?? ProjectId);
        }

        public ProjectId AddProject(string projectName, string projectPath)
        {
            var id = ProjectId.CreateNewId(projectName);
            var info = ProjectInfo.Create(id, VersionStamp.Create(), projectName, projectName, Language, projectPath,
                compilationOptions: CreateCompilationOptions(), parseOptions: CreateParseOptions());
            Change(s => s.AddProject(info));
            return id;
        }

        public bool RemoveProject(ProjectId projectId)
        {
            if (projectId == null || GetProject(projectId) == null)
                return false;
            Change(s => s.RemoveProject(projectId));
            return true;
        }

        public void SetProjectConditionals(string[] conditionals, ProjectId projectId)
        {
            ChangeProject(projectId, p => p.WithParseOptions(WithConditionals(p.ParseOptions, conditionals ?? new string[0])));
        }

        public void SetProjectOptions(string[] options, ProjectId projectId)
        {
            // Only LanguageVersion changes how code parses; IsWPF and IsMAUI name the UI technology
            // the XAML side of a project uses and change nothing here.
            foreach (var option in options ?? new string[0])
            {
                const string languageVersion = "LanguageVersion=";
                if (option.StartsWith(languageVersion, StringComparison.OrdinalIgnoreCase))
                    ChangeProject(projectId, p => p.WithParseOptions(WithLanguageVersion(p.ParseOptions, option.Substring(languageVersion.Length))));
            }
        }

        public void RegisterCodeFiles(string[] files, ProjectId projectId)
        {
            foreach (var file in files ?? new string[0])
            {
                if (File.Exists(file))
                    RegisterCode(file, File.ReadAllText(file), projectId);
            }
        }

        public void UnregisterCodeFiles(string[] files, ProjectId projectId)
        {
            foreach (var file in files ?? new string[0])
            {
                var document = FindDocument(file, projectId);
                if (document != null)
                    RemoveDocument(document.Id);
            }
        }

        public Document RegisterCode(string fileName, string text, ProjectId projectId)
        {
            lock (sync)
            {
                var document = FindDocument(fileName, projectId);
                if (document != null)
                    return UpdateDocument(document.Id, SourceText.From(text ?? string.Empty));
                var id = DocumentId.CreateNewId(projectId ?? ProjectId, fileName);
                var parseOptions = GetProject(projectId).ParseOptions;
                Change(s => s.AddDocument(DocumentInfo.Create(id, Path.GetFileName(fileName),
                    loader: TextLoader.From(TextAndVersion.Create(SourceText.From(text ?? string.Empty, Encoding.UTF8), VersionStamp.Create())),
                    filePath: fileName, sourceCodeKind: parseOptions.Kind)));
                return workspace.CurrentSolution.GetDocument(id);
            }
        }

        public void ReplaceCodeFile(string fileName, string text, ProjectId projectId)
        {
            RegisterCode(fileName, text, projectId);
        }

        public Document FindDocument(string fileName, ProjectId projectId)
        {
            return GetProject(projectId)?.Documents.FirstOrDefault(x => string.Equals(x.FilePath ?? x.Name, fileName, StringComparison.OrdinalIgnoreCase));
        }

        public Document UpdateDocument(DocumentId documentId, SourceText text)
        {
            Change(s => s.WithDocumentText(documentId, text));
            return workspace.CurrentSolution.GetDocument(documentId);
        }

        public void RemoveDocument(DocumentId documentId)
        {
            Change(s => s.GetDocument(documentId) != null ? s.RemoveDocument(documentId) : s);
        }

        public IRoslynSolution WithDefaultAssemblies(TechnologyEnvironment technology, bool keepExisting, ProjectId projectId, TargetFramework targetFramework)
        {
            // Reference assemblies where the SDK or targeting pack is installed, else the
            // assemblies of the running framework.
            var provider = DefaultAssembliesProviderFactory.CreateDefaultAssembliesProvider();
            var files = provider.GetDefaultAssemblies(technology, targetFramework).Where(File.Exists).ToArray();
            if (files.Length == 0)
                files = provider.GetDefaultAssemblies(technology, targetFramework, true).Where(File.Exists).ToArray();
            var references = files.Select(GetFileReference).ToArray();
            ChangeProject(projectId, p => keepExisting
                ? p.AddMetadataReferences(references.Where(x => !p.MetadataReferences.Contains(x)))
                : p.WithMetadataReferences(references));
            return this;
        }

        public bool RegisterAssembly(string reference, ProjectId projectId)
        {
            string file = ResolveAssembly(reference, projectId);
            if (file == null)
                return false;
            var metadata = GetFileReference(file);
            ChangeProject(projectId, p => p.MetadataReferences.Contains(metadata) ? p : p.AddMetadataReference(metadata));
            return true;
        }

        public void RegisterAssemblies(string[] references, ProjectId projectId, TargetFramework targetFramework = null)
        {
            foreach (var reference in references ?? new string[0])
                RegisterAssembly(reference, projectId);
        }

        public void UnregisterAssemblies(string[] references, ProjectId projectId)
        {
            var names = new HashSet<string>((references ?? new string[0]).Select(AssemblyName), StringComparer.OrdinalIgnoreCase);
            ChangeProject(projectId, p => p.WithMetadataReferences(p.MetadataReferences.Where(x => !names.Contains(AssemblyName(x.Display ?? string.Empty)))));
        }

        public void AddImageReference(byte[] image, ProjectId projectId)
        {
            ChangeProject(projectId, p => p.AddMetadataReference(MetadataReference.CreateFromImage(image)));
        }

        public void RegisterProjectReferences(string[] projectReferences, ProjectId projectId)
        {
            foreach (var name in projectReferences ?? new string[0])
            {
                var referenced = GetProject(name);
                if (referenced != null)
                    ChangeProject(projectId, p => p.AllProjectReferences.Any(x => x.ProjectId == referenced.Id) ? p : p.AddProjectReference(new ProjectReference(referenced.Id)));
            }
        }

        public void UnregisterProjectReferences(string[] projectReferences, ProjectId projectId)
        {
            // A null list removes every project reference.
            ChangeProject(projectId, p => p.WithProjectReferences(p.AllProjectReferences.Where(x => projectReferences != null
                && !projectReferences.Any(n => string.Equals(p.Solution.GetProject(x.ProjectId)?.Name, n, StringComparison.OrdinalIgnoreCase)))));
        }

        public void RegisterNamespaces(string[] namespaces, ProjectId projectId, string rootNamespace)
        {
            ChangeProject(projectId, p => WithNamespaces(p, namespaces ?? new string[0], rootNamespace));
        }

        protected abstract CompilationOptions CreateCompilationOptions();

        protected abstract ParseOptions CreateParseOptions();

        protected abstract ParseOptions WithConditionals(ParseOptions options, string[] conditionals);

        protected abstract ParseOptions WithLanguageVersion(ParseOptions options, string version);

        protected abstract Project WithNamespaces(Project project, string[] namespaces, string rootNamespace);

        protected void ChangeProject(ProjectId projectId, Func<Project, Project> change)
        {
            Change(s =>
            {
                var project = s.GetProject(projectId ?? ProjectId);
                return project != null ? change(project).Solution : s;
            });
        }

        protected void Change(Func<Solution, Solution> change)
        {
            lock (sync)
            {
                var solution = change(workspace.CurrentSolution);
                if (solution != workspace.CurrentSolution && !workspace.TryApplyChanges(solution))
                    throw new InvalidOperationException("The Roslyn workspace refused the change.");
            }
        }

        private static MetadataReference GetFileReference(string file)
        {
            return FileReferences.GetOrAdd(file, x => MetadataReference.CreateFromFile(x));
        }

        private static string AssemblyName(string reference)
        {
            string name = Path.GetFileName(reference);
            return name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                ? Path.GetFileNameWithoutExtension(name) : name;
        }

        // A path is taken as it is; a simple name ("System.Xml" or "System.Xml.dll") is looked up
        // beside the references the project has, then among the assemblies the process can load.
        private string ResolveAssembly(string reference, ProjectId projectId)
        {
            if (string.IsNullOrEmpty(reference))
                return null;
            if (File.Exists(reference))
                return Path.GetFullPath(reference);
            string name = AssemblyName(reference);
            foreach (var folder in GetProject(projectId).MetadataReferences.OfType<PortableExecutableReference>()
                .Select(x => Path.GetDirectoryName(x.FilePath ?? string.Empty)).Where(x => !string.IsNullOrEmpty(x)).Distinct())
            {
                string file = Path.Combine(folder, name + ".dll");
                if (File.Exists(file))
                    return file;
            }

            try
            {
                string location = Assembly.Load(new AssemblyName(name)).Location;
                return string.IsNullOrEmpty(location) ? null : location;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

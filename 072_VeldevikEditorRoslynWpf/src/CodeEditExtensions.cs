using Veldevik.Common;
using Veldevik.Common.Projects;
using Veldevik.Common.Projects.DotNet;
using Veldevik.Editor.Common.Wpf;
using Veldevik.Editor.Wpf;
using Veldevik.Syntax.Parsers.XAML;
using System;
using System.Linq;
using Veldevik.Syntax.Parsers.Roslyn;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using System.IO;
using Veldevik.Common.DotNet.Projects;

namespace Veldevik.Editor.Roslyn.Wpf
{
    /// <summary>
    /// This class adds methods to <see cref="ScriptCodeEdit"/> class to edit Roslyn syntax code.
    /// </summary>
    public static class CodeEditExtensions
    {
        /// <summary>
        /// This class allows to parse C# scripts.
        /// </summary>
        public class CsScriptParser : CsParser
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="CsScriptParser"/> class.
            /// </summary>
            public CsScriptParser()
                : base(Syntax.Parsers.Roslyn.CodeCompletion.CsSolution.DefaultScriptSolution)
            {
            }
        }

        /// <summary>
        /// This class allows to parse VB.NET scripts.
        /// </summary>
        public class VbScriptParser : VbParser
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="VbScriptParser"/> class.
            /// </summary>
            public VbScriptParser()
                : base(Syntax.Parsers.Roslyn.CodeCompletion.VbSolution.DefaultScriptSolution)
            {
            }
        }

        /// <summary>
        /// Occurs when we should resolve assembly reference, i.e. get assembly location or assembly image.
        /// </summary>
        public static event EventHandler<ResolveReferenceEventArgs>? ReferenceResolve;

        /// <summary>
        /// Initializes the static members of the <see cref="CodeEditExtensions"/> class.
        /// </summary>
        static CodeEditExtensions()
        {
            // Registering here makes the mapping exist before any edit control picks a parser, but
            // only once this static constructor has run; touching any member of this class, such
            // as InitSyntax, triggers it.
            ScriptCodeEdit.Parsers[".cs"] = typeof(CsParser);
            // Script files get their own parser subclass so that they bind to the shared script
            // workspace rather than the regular code workspace.
            ScriptCodeEdit.Parsers[".csx"] = typeof(CsScriptParser);
            ScriptCodeEdit.Parsers[".vb"] = typeof(VbParser);
            // VB script files use VbScriptParser, which passes VbSolution.DefaultScriptSolution to
            // its base constructor.
            ScriptCodeEdit.Parsers[".vbx"] = typeof(VbScriptParser);
            ScriptCodeEdit.Parsers[".xaml"] = typeof(XAMLParser);
        }

        /// <summary>
        /// Initializes Roslyn syntax in the edit control.
        /// </summary>
        public static void InitSyntax()
        {
            // This method exists to ensure that this assembly is loaded.
        }

        /// <summary>
        /// Initializes Roslyn syntax in the edit control.
        /// </summary>
        public static void InitSyntax(this IScriptEdit edit)
        {
            // This method exists to ensure that this assembly is loaded.
        }

        /// <summary>
        /// Extends <see cref="ScriptCodeEdit"/> class with the ability to get 'Document' of a syntax parser.
        /// Document is the <c>Microsoft.CodeAnalysis.Document</c>.
        /// Gets the document of a parser, if the parser is the <see cref="RoslynParser"/>.
        /// </summary>
        /// <param name="edit">The extended control.</param>
        /// <returns>The parser document if the parser is the <see cref="RoslynParser"/>.</returns>
        public static object Document(this IScriptEdit edit)
        {
            if (edit is ScriptCodeEdit codeEdit &&
                codeEdit.Lexer is RoslynParser parser)
            {
                // Returned as object so callers don't need a compile-time dependency on the Roslyn
                // document type.
                return parser.Repository.Document!;
            }

            // Any control that isn't a ScriptCodeEdit with a Roslyn parser has no document, and
            // the caller gets null.
            return null;
        }

        /// <summary>
        /// Opens project.
        /// </summary>
        /// <param name="extension">The selected control file extension.</param>
        /// <param name="project">The project.</param>
        /// <param name="sourceFiles">The source files from the project.</param>
        public static void OpenProject(
            string extension,
            DotNetProject project,
            string[]? sourceFiles = null)
        {
            // The project must exist in the workspace before the steps below, because each of them
            // looks the project up by name and applies to the workspace default when it isn't
            // found.
            OpenProject(extension, project.ProjectName, project.ProjectFileName);

            // When no explicit file list is given, every file of the project is registered.
            sourceFiles ??= project.Files.ToArray();

            if (sourceFiles.Length > 0)
            {
                RegisterCode(extension, sourceFiles, project.ProjectName);
            }

            // _MyType is passed as a conditional symbol only when the project declares one;
            // otherwise the project's conditionals are left untouched.
            if (!string.IsNullOrEmpty(project.MyType))
            {
                SetConditionals(extension, project.ProjectName, new string[]
                {
                    $"_MyType={project.MyType}",
                });
            }

            if (project.ImportedNamespaces.Count > 0)
            {
                RegisterNamespaces(
                    extension,
                    project.ImportedNamespaces.ToArray(),
                    project.ProjectName,
                    project.RootNamespace);
            }

            // Plain and automatic references contribute full names, while framework references
            // contribute their hint paths. Distinct then drops duplicates, for example when an
            // assembly is listed both directly and through a framework reference.
            var references = project.References
            .Concat(project.AutoReferences)
            .Select(x => x.FullName)
            .Concat(
                project.FrameworkReferences
                .SelectMany(x => x.Assemblies)
                .Select(x => x.HintPath))
            .Distinct().ToArray();

            // Assemblies are registered last. Because no technology is passed, RegisterAssemblies
            // detects it from these reference names.
            RegisterAssemblies(
                extension,
                project.TryResolveAbsolutePaths(references).ToArray(),
                projectName: project.ProjectName,
                targetFramework: project.TargetFramework);
        }

        /// <summary>
        /// Opens project.
        /// </summary>
        /// <param name="extension">The selected control file extension.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="projectPath">The full path to project location.</param>
        public static void OpenProject(string extension, string projectName, string projectPath)
        {
            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            var project = solution.GetProject(projectName);

            // Opening an already present project is a no-op, so calling this twice doesn't
            // duplicate the project or change its path.
            if (project is null)
            {
                solution.AddProject(projectName, projectPath);
            }
        }

        /// <summary>
        /// Set conditional symbols.
        /// </summary>
        /// <param name="extension">The selected control file extension.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="conditionals">The conditionals symbols.</param>
        public static void SetConditionals(string extension, string projectName, string[] conditionals)
        {
            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            var project = solution.GetProject(projectName);

            // Unlike the other helpers, this one does nothing for an unknown project instead of
            // falling back to the workspace default.
            if (project is null)
            {
                return;
            }

            solution.SetProjectConditionals(conditionals, project.Id);
        }

        /// <summary>
        /// Closes project.
        /// </summary>
        /// <param name="extension">The selected control file extension.</param>
        /// <param name="projectName">Name of the project.</param>
        public static bool CloseProject(string extension, string projectName)
        {
            var solution = GetSolution(extension);
            if (solution is null)
            {
                return false;
            }

            var project = solution.GetProject(projectName);
            if (project is null)
            {
                return false;
            }

            // The workspace's own default project can never be closed, and an attempt to close it
            // returns false.
            if (project.Id == solution.ProjectId)
            {
                return false;
            }

            return solution.RemoveProject(project.Id);
        }

        /// <summary>
        /// Registers the code files.
        /// </summary>
        /// <param name="extension">The selected control file extension.</param>
        /// <param name="files">The files.</param>
        /// <param name="projectName">Name of the project.</param>
        public static void RegisterCode(string extension, string[] files, string? projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            // A missing or unknown project name gives a null id, so the files go to the workspace
            // default project.
            var project = !string.IsNullOrEmpty(projectName)
                ? solution.GetProject(projectName)
                : null;

            solution.RegisterCodeFiles(files, project?.Id);
        }

        /// <summary>
        /// Registers code.
        /// </summary>
        /// <param name="extension">The selected control file extension.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="text">The text.</param>
        /// <param name="projectName">Name of the project.</param>
        public static void RegisterCode(
            string extension,
            string fileName,
            string text,
            string? projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            var project = !string.IsNullOrEmpty(projectName)
                ? solution.GetProject(projectName)
                : null;

            solution.RegisterCode(fileName, text, project?.Id);
        }

        /// <summary>
        /// Replaces code.
        /// </summary>
        /// <param name="extension">The selected control file extension.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="text">The text.</param>
        /// <param name="projectName">Name of the project.</param>
        public static void ReplaceCodeFile(
            string extension,
            string fileName,
            string text,
            string? projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            var project = !string.IsNullOrEmpty(projectName)
                ? solution.GetProject(projectName)
                : null;

            solution.ReplaceCodeFile(fileName, text, project?.Id);
        }

        /// <summary>
        /// Detects the technology environment based on references names.
        /// </summary>
        /// <param name="references">Names of the references.</param>
        /// <returns>Found technology environment.</returns>
        public static TechnologyEnvironment DetectTechnologyEnvironmentFromReferences(string[] references)
        {
            // References are compared by file name only, ignoring case, so "System.Drawing"
            // matches a bare name, "System.Drawing.dll", or a path ending in either.
            bool HaveReference(string reference)
            {
                return references.Any(x => Path.GetFileName(x).Equals(reference, StringComparison.OrdinalIgnoreCase)
                    || Path.GetFileName(x).Equals(reference + ".dll", StringComparison.OrdinalIgnoreCase));
            }

            // Either of these two references is enough to mark the project as WinForms.
            bool isWinForms = HaveReference("System.Windows.Forms") || HaveReference("System.Drawing");
            bool isWPF = HaveReference("PresentationCore");

            // A project that references both stacks is reported as Both, not as whichever check
            // happens to come first.
            if (isWPF && isWinForms)
            {
                return TechnologyEnvironment.Both;
            }

            if (isWinForms)
            {
                return TechnologyEnvironment.WinForms;
            }

            if (isWPF)
            {
                return TechnologyEnvironment.WPF;
            }

            return TechnologyEnvironment.Other;
        }

        /// <summary>
        /// Registers the assemblies.
        /// </summary>
        /// <param name="extension">The selected control file extension.</param>
        /// <param name="references">The references.</param>
        /// <param name="technology">The technology.</param>
        /// <param name="keepExisting">if set to <c>true</c> [keep existing].</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="targetFramework">The target framework.</param>
        public static void RegisterAssemblies(
            string extension,
            string[]? references,
            TechnologyEnvironment? technology = null,
            bool keepExisting = false,
            string? projectName = null,
            TargetFramework? targetFramework = null)
        {
            if (references is null)
            {
                return;
            }

            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            var project = !string.IsNullOrEmpty(projectName)
                ? solution.GetProject(projectName)
                : null;

            // An explicit technology always wins; detection runs only when the caller passed null.
            if (technology is null)
            {
                technology = DetectTechnologyEnvironmentFromReferences(references);
            }

            // The default assemblies for the technology are applied first, on the existing
            // workspace since createNewSolution is false, and the given references are then added
            // on top. keepExisting controls whether earlier references survive that reset.
            solution.WithDefaultAssemblies(
                technology!.Value,
                keepExisting,
                project?.Id,
                targetFramework,
                createNewSolution: false)
                .RegisterAssemblies(references, project?.Id, targetFramework);
        }

        /// <summary>
        /// Registers the project references.
        /// </summary>
        /// <param name="extension">The selected control file extension.</param>
        /// <param name="projectReferences">The project references.</param>
        /// <param name="projectName">Name of the project.</param>
        public static void RegisterProjectReferences(
            string extension,
            string[]? projectReferences,
            string? projectName = null)
        {
            if (projectReferences is null)
            {
                return;
            }

            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            var project = !string.IsNullOrEmpty(projectName)
                ? solution.GetProject(projectName)
                : null;

            solution.RegisterProjectReferences(projectReferences, project?.Id);
        }

        /// <summary>
        /// Clears the assemblies.
        /// </summary>
        /// <param name="extension">The selected control file extension.</param>
        /// <param name="projectName">Name of the project.</param>
        public static void UnregisterAssemblies(string extension, TechnologyEnvironment technology = TechnologyEnvironment.WinForms, string? projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            var project = !string.IsNullOrEmpty(projectName)
                ? solution.GetProject(projectName)
                : null;

            // Unregistering works by resetting the project to the technology's default assembly
            // set, with the existing references not kept, since keepExisting is left at its
            // default here.
            solution.WithDefaultAssemblies(technology, createNewSolution: false, projectId: project?.Id);
        }

        /// <summary>
        /// Registers the namespaces.
        /// </summary>
        /// <param name="extension">The selected control file extension.</param>
        /// <param name="namespaces">The namespaces.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="rootNamespace">The root namespace.</param>
        public static void RegisterNamespaces(
            string extension,
            string[]? namespaces,
            string? projectName = null,
            string? rootNamespace = null)
        {
            if (namespaces is null)
            {
                return;
            }

            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            var project = !string.IsNullOrEmpty(projectName)
                ? solution.GetProject(projectName)
                : null;

            solution.RegisterNamespaces(namespaces, project?.Id, rootNamespace);
        }

        public static void UnregisterProjectReferences(string extension, string? projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            var project = !string.IsNullOrEmpty(projectName)
                ? solution.GetProject(projectName)
                : null;

            // With no explicit list, all project references of the target project are removed.
            solution.UnregisterProjectReferences(projectId: project?.Id);
        }

        public static void UnregisterProjectReferences(
            string extension,
            string[] projectReferences,
            string? projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            var project = !string.IsNullOrEmpty(projectName)
                ? solution.GetProject(projectName)
                : null;

            solution.UnregisterProjectReferences(projectReferences, projectId: project?.Id);
        }

        public static void UnregisterCode(string extension, string[] files, string? projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution is null)
            {
                return;
            }

            var project = !string.IsNullOrEmpty(projectName)
                ? solution.GetProject(projectName)
                : null;

            solution.UnregisterCodeFiles(files, project?.Id);
        }

        /// <summary>
        /// Registers the assembly.
        /// </summary>
        /// <param name="edit">The control.</param>
        /// <param name="reference">The reference.</param>
        public static void RegisterAssembly(this IScriptEdit edit, string reference)
        {
            if (edit is ScriptCodeEdit codeEdit &&
                codeEdit.Lexer is RoslynParser parser)
            {
                var repository = parser.Repository;
                // The event is raised only when the repository can't register the reference by
                // itself.
                if (!repository.RegisterAssembly(reference))
                {
                    if (OnResolveReference(edit, reference, out string? assemblyLocation, out byte[]? assemblyImage))
                    {
                        // When the handler supplies an in-memory image, it takes precedence over a
                        // file location, and a handled event with neither adds nothing.
                        if (assemblyImage is not null)
                        {
                            repository.AddImageReference(assemblyImage);
                        }
                        else if (!string.IsNullOrEmpty(assemblyLocation))
                        {
                            repository.AddFileReference(assemblyLocation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters the assembly.
        /// </summary>
        /// <param name="edit">The control.</param>
        /// <param name="reference">The reference.</param>
        public static void UnregisterAssembly(this IScriptEdit edit, string reference)
        {
            if (edit is ScriptCodeEdit codeEdit &&
                codeEdit.Lexer is RoslynParser parser)
            {
                var repository = parser.Repository;
                repository.UnregisterAssembly(reference);
            }
        }

        /// <summary>
        /// Registers the assemblies.
        /// </summary>
        /// <param name="edit">The control.</param>
        /// <param name="references">The references.</param>
        public static void RegisterAssemblies(this IScriptEdit edit, string[]? references)
        {
            if (references is null)
            {
                return;
            }

            if (edit is not ScriptCodeEdit codeEdit ||
                codeEdit.Lexer is not RoslynParser parser)
            {
                return;
            }

            var repository = parser.Repository;
            repository.RegisterAssemblies(references);
        }

        /// <summary>
        /// Unregisters the assemblies.
        /// </summary>
        /// <param name="edit">The control.</param>
        /// <param name="assemblies">The names of assemblies.</param>
        public static void UnregisterAssemblies(this IScriptEdit edit, string[]? assemblies)
        {
            if (assemblies is null)
            {
                return;
            }

            if (edit is not ScriptCodeEdit codeEdit ||
                codeEdit.Lexer is not RoslynParser parser)
            {
                return;
            }

            var repository = parser.Repository;
            repository.UnregisterAssemblies(assemblies);
        }

        /// <summary>
        /// Registers the namespaces.
        /// </summary>
        /// <param name="edit">The control.</param>
        /// <param name="namespaces">The namespaces.</param>
        /// <param name="rootNamespace">The root namespace.</param>
        public static void RegisterNamespaces(
            this IScriptEdit edit,
            string[]? namespaces,
            string? rootNamespace = null)
        {
            if (namespaces is null)
            {
                return;
            }

            if (edit is ScriptCodeEdit codeEdit &&
                codeEdit.Lexer is RoslynParser parser)
            {
                var repository = parser.Repository;
                repository.RegisterNamespaces(namespaces, rootNamespace);
            }
        }

        /// <summary>
        /// Registers the default assemblies.
        /// </summary>
        /// <param name="edit">The control.</param>
        /// <param name="technology">The technology.</param>
        /// <param name="keepExisting">if set to <c>true</c> [keep existing].</param>
        public static void RegisterDefaultAssemblies(
            this IScriptEdit edit,
            TechnologyEnvironment technology = TechnologyEnvironment.WinForms,
            bool keepExisting = false)
        {
            if (edit is ScriptCodeEdit codeEdit &&
                codeEdit.Lexer is RoslynParser parser)
            {
                var repository = parser.Repository;
                repository.RegisterDefaultAssemblies(technology, keepExisting, createNewSolution: false);
            }
        }

        /// <summary>
        /// Registers the code.
        /// </summary>
        /// <param name="edit">The control.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="text">The text.</param>
        public static void RegisterCode(this IScriptEdit edit, string fileName, string text)
        {
            if (edit is ScriptCodeEdit codeEdit &&
                codeEdit.Lexer is RoslynParser parser)
            {
                var repository = parser.Repository;
                repository.AddDocument(fileName, text);
            }
        }

        /// <summary>
        /// Unregisters the code.
        /// </summary>
        /// <param name="edit">The control.</param>
        /// <param name="fileName">Name of the file.</param>
        public static void UnregisterCode(this IScriptEdit edit, string fileName)
        {
            if (edit is ScriptCodeEdit codeEdit &&
                codeEdit.Lexer is RoslynParser parser)
            {
                var repository = parser.Repository;
                repository.RemoveDocument(fileName);
            }
        }

        /// <summary>
        /// Rescans the whole text and colorize it. It can be useful in the scripts mode.
        /// </summary>
        /// <param name="edit">The control.</param>
        public static void Rescan(this IScriptEdit edit)
        {
            if (edit is ScriptCodeEdit codeEdit &&
                codeEdit.Lexer is ISyntaxParser parser)
            {
                parser.ReparseText();
            }
        }

        /// <summary>
        /// Sets the file name and project name. If project name is not empty, mode
        /// the associated roslyn solution is the roslyn project.
        /// </summary>
        /// <param name="edit">The control.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="projectName">Name of the project.</param>
        public static void SetFileNameAndProject(this IScriptEdit edit, string fileName, string projectName)
        {
            // The file name is set even when the control has no Roslyn parser.
            edit.FileName = fileName;
            if (edit is ScriptCodeEdit codeEdit &&
                codeEdit.Lexer is RoslynParser parser)
            {
                parser.ProjectName = projectName;
                var solution = parser.Repository.Solution;
                if (solution is not null)
                {
                    // The extension is lowercased so ".CSX" is also treated as a script.
                    var ext = Path.GetExtension(fileName).ToLower();
                    switch (ext)
                    {
                        case ".csx":
                        case ".vbx":
                            // Script files resolve their relative references against their own
                            // directory, and this replaces any search paths set before.
                            solution.ScriptSearchPaths = new string[]
                            {
                                Path.GetDirectoryName(fileName)
                            };
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Only these four extensions map to a Roslyn workspace; any other extension, including
        /// ".xaml", yields null, so every public helper that uses it silently does nothing. The
        /// comparison lowercases the input, so ".CS" and ".cs" share a workspace.
        /// </summary>
        private static IRoslynSolution GetSolution(string extension)
        {
            switch (extension.ToLower())
            {
                case ".cs":
                    return CsSolution.DefaultSolution;
                case ".vb":
                    return VbSolution.DefaultSolution;
                case ".csx":
                    return CsSolution.DefaultScriptSolution;
                case ".vbx":
                    return VbSolution.DefaultScriptSolution;
            }

            return null;
        }

        private static bool OnResolveReference(
            this IScriptEdit edit,
            string reference,
            out string? assemblyLocation,
            out byte[]? assemblyImage)
        {
            assemblyLocation = null;
            assemblyImage = null;

            // With no subscriber, or when no subscriber sets Handled, resolution fails and both
            // outputs stay null.
            if (ReferenceResolve is not null)
            {
                var e = new ResolveReferenceEventArgs(reference);
                ReferenceResolve(edit, e);
                if (e.Handled)
                {
                    assemblyLocation = e.AssemblyLocation;
                    assemblyImage = e.AssemblyImage;
                    return true;
                }
            }

            return false;
        }
    }
}

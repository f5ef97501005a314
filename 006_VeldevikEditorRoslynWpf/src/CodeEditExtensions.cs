using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Veldevik.Common;
using Veldevik.Common.Projects.DotNet;
using Veldevik.Editor.Common.Wpf;
using Veldevik.Syntax;
using Veldevik.Syntax.Parsers.Roslyn;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Veldevik.Syntax.Parsers.XAML;
using Microsoft.CodeAnalysis;

namespace Veldevik.Editor.Roslyn.Wpf
{
    /// <summary>
    /// Extensions to use Microsoft Roslyn within the editor.
    /// </summary>
    public static class CodeEditExtensions
    {
        /// <summary>
        /// Occurs when file or assembly should be resolved for editor using custom code.
        /// </summary>
        public static event EventHandler<ResolveReferenceEventArgs> ReferenceResolve;

        /// <summary>
        /// Registers parsers for Roslyn files inside editor.
        /// </summary>
        static CodeEditExtensions()
        {
            // Runs once, on first use of this class, so the mapping from extension to parser type
            // exists before any editor picks a parser. Later assignments to these keys would
            // replace these types.
            ScriptCodeEdit.Parsers[".cs"] = typeof(CsParser);
            ScriptCodeEdit.Parsers[".csx"] = typeof(CsScriptParser);
            ScriptCodeEdit.Parsers[".vb"] = typeof(VbParser);
            ScriptCodeEdit.Parsers[".vbx"] = typeof(VbScriptParser);
            ScriptCodeEdit.Parsers[".xaml"] = typeof(XAMLParser);
        }

        public static void InitSyntax()
        {
        }

        public static void InitSyntax(this IScriptEdit edit)
        {
        }

        /// <summary>
        /// Returns compilation unit document.
        /// </summary>
        /// <param name="edit">Editor.</param>
        /// <returns>Document.</returns>
        public static object Document(this IScriptEdit edit)
        {
            // Editors that are not ScriptCodeEdit, or whose lexer is not a Roslyn parser, yield
            // null instead of throwing. The same guard pattern is used by every extension method
            // below.
            var codeEdit = edit as ScriptCodeEdit;
            if (codeEdit == null)
                return default;
            if (codeEdit.Lexer is not RoslynParser codeParser)
                return default;
            return codeParser.Repository.Document;
        }

        /// <summary>
        /// Opens a project for <see cref="ScriptCodeEdit"/>.
        /// </summary>
        public static void OpenProject(DotNetProject project, string[] sourceFiles = null)
        {
            var extension = $".{project.DefaultExtension}";
            // The project must exist in the solution before the steps below run, because each of
            // them looks it up by name and silently does nothing when it is missing.
            OpenProject(extension, project.ProjectName, project.ProjectFileName);

            // When no file list is passed, only project files ending in the project extension are
            // taken as sources. An empty result skips registration entirely.
            sourceFiles ??= project.Files.Where(x => x.EndsWith(project.ProjectExtension)).ToArray();

            if (sourceFiles.Length > 0)
            {
                RegisterCode(extension, sourceFiles, project.ProjectName);
            }

            if (!string.IsNullOrEmpty(project.MyType))
            {
                // Visual Basic projects with a MyType get it passed as the conditional symbol
                // "_MyType=value", for example "_MyType=WindowsForms".
                SetConditionals(extension, project.ProjectName, new string[] { "_MyType=" + project.MyType });
            }

            // Apply project options: WPF, MAUI, LanguageVersion
            var projectOptions = new List<string>();
            if (project.IsWpf) projectOptions.Add("IsWPF");
            if (project.IsMaui) projectOptions.Add("IsMAUI");
            if (!string.IsNullOrEmpty(project.LanguageVersion))
                projectOptions.Add("LanguageVersion=" + project.LanguageVersion);
            // Options are sent only when at least one applies, so a plain project leaves whatever
            // options were set earlier untouched.
            if (projectOptions.Count > 0)
                SetProjectOptions(extension, project.ProjectName, projectOptions.ToArray());

            if (project.ImportedNamespaces.Count > 0)
                RegisterNamespaces(extension, project.ImportedNamespaces.ToArray(), project.ProjectName,
                    project.RootNamespace);

            var references = project
                .References.Concat(project.AutoReferences)
                .Select(x => x.FullName)
                .Concat(project.FrameworkReferences.SelectMany(x => x.Assemblies).Select(x => x.HintPath))
                .Distinct()
                .ToArray();
            // Technology is not passed, so RegisterAssemblies detects it from these resolved paths
            // and the target framework.
            RegisterAssemblies(extension, project.TryResolveAbsolutePaths(references).ToArray(),
                projectName: project.ProjectName, targetFramework: project.TargetFramework);
        }

        /// <summary>
        /// Opens a <see cref="ScriptCodeEdit"/> project.
        /// </summary>
        public static void OpenProject(string extension, string projectName, string projectPath)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;

            // Adding only when the name is missing keeps repeated opens idempotent, so reopening a
            // project never creates a second project with the same name in the solution.
            if (solution.GetProject(projectName) == null)
                solution.AddProject(projectName, projectPath);
        }

        public static Project? GetProject(DotNetProject project)
        {
            var solution = GetSolution($".{project.DefaultExtension}");
            if (solution == null)
                return null;
            return solution.GetProject(project.ProjectName);
        }

        public static void SetConditionals(string extension, string projectName, string[] conditionals)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;
            var prj = solution.GetProject(projectName);
            if (prj == null)
                return;
            solution.SetProjectConditionals(conditionals, prj.Id);
        }

        /// <summary>
        /// Sets project options for WPF/MAUI/LanguageVersion detection.
        /// </summary>
        /// <param name="extension">File extension (e.g. ".xaml").</param>
        /// <param name="projectName">Project name.</param>
        /// <param name="options">Options array (e.g. "IsWPF", "IsMAUI", "LanguageVersion=12").</param>
        public static void SetProjectOptions(string extension, string projectName, string[] options)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;
            var prj = solution.GetProject(projectName);
            if (prj == null)
                return;
            solution.SetProjectOptions(options, prj.Id);
        }

        /// <summary>
        /// Closes a <see cref="ScriptCodeEdit"/> project.
        /// </summary>
        public static bool CloseProject(string extension, string projectName)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return false;
            var prj = solution.GetProject(projectName);
            if (prj == null)
                return false;
            // The solution's own root project can never be closed through this method; it is
            // reported as false, the same as an unknown project, so callers cannot tell the two
            // cases apart.
            if (prj.Id == solution.ProjectId)
                return false;
            return solution.RemoveProject(prj.Id);
        }

        /// <summary>
        /// Refresh <see cref="ScriptCodeEdit"/> project after project is updated.
        /// It updates an assembly and code files.
        /// </summary>
        /// <param name="project">Project.</param>
        /// <param name="files">Project files to use <see cref="ScriptCodeEdit"/>.</param>
        public static bool RefreshProject(DotNetProject project, string[] files)
        {
            var extension = $".{project.DefaultExtension}";

            // Same reference set as OpenProject: explicit and automatic references by full name,
            // plus the hint paths of every framework assembly, with duplicates dropped. Keep the
            // two in step, or a refresh will register a different set than the open did.
            var references = project
                .References.Concat(project.AutoReferences)
                .Select(x => x.FullName)
                .Concat(project.FrameworkReferences.SelectMany(x => x.Assemblies).Select(x => x.HintPath))
                .Distinct()
                .ToArray();
            // References are re-registered before the project lookup, so assemblies are refreshed
            // even when the project is then not found and false is returned.
            RegisterAssemblies(extension, project.TryResolveAbsolutePaths(references).ToArray(),
                projectName: project.ProjectName, targetFramework: project.TargetFramework);

            var solution = GetSolution(extension);
            if (solution == null)
                return false;
            var prj = solution.GetProject(project.ProjectName);
            if (prj == null)
                return false;
            // This is a lazy query over the live project; both Except calls below run it before
            // anything is unregistered or registered, so the two lists reflect the state before
            // any change.
            var currentFiles = prj.Documents.Select(x => x.FilePath).Where(x => x != null);

            // Files are compared by exact path string, so the same file written with a different
            // case or separator counts as both removed and added.
            var filesToRegister = files.Except(currentFiles).ToArray();
            var filesToUnregister = currentFiles.Except(files).ToArray();
            // Removal runs before registration, so a path that leaves and returns between
            // refreshes ends up registered once rather than clashing with its old document.
            if (filesToUnregister.Length > 0)
            {
                solution.UnregisterCodeFiles(filesToUnregister, prj.Id);
            }

            if (filesToRegister.Length > 0)
            {
                solution.RegisterCodeFiles(filesToRegister, prj.Id);
            }

            return true;
        }

        public static void RegisterCode(string extension, string[] files, string projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;
            var prj = !string.IsNullOrEmpty(projectName) ? solution.GetProject(projectName) : null;

            solution.RegisterCodeFiles(files, prj?.Id);
        }

        public static void RegisterCode(string extension, string fileName, string text, string projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;
            var prj = !string.IsNullOrEmpty(projectName) ? solution.GetProject(projectName) : null;
            solution.RegisterCode(fileName, text, prj?.Id);
        }

        /// <summary>
        /// Replaces a source file in the environment. The file is used during compilation.
        /// </summary>
        /// <param name="extension">Extension of the source file.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="text">File text.</param>
        /// <param name="projectName">Project name.</param>
        public static void ReplaceCodeFile(string extension, string fileName, string text, string projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;
            var prj = !string.IsNullOrEmpty(projectName) ? solution.GetProject(projectName) : null;
            solution.ReplaceCodeFile(fileName, text, prj?.Id);
        }

        /// <summary>
        /// Analyzes assembly file names and tries to determine the .NET technology environment.
        /// Used for import statements and root namespace are determined automatically during compilation depending
        /// on this.
        /// </summary>
        /// <param name="references">An array with assembly file names or full paths.</param>
        /// <returns>Type of the technology environment. Defaults to <see cref="TechnologyEnvironment.NetCore"/>.
        /// If it's detected as Android or iOS by TargetFramework, returns those respectively.</returns>
        public static TechnologyEnvironment DetectTechnologyEnvironmentFromReferences(TargetFramework? targetFramework, string[] references)
        {
            // Only the file name part of each reference is compared, case-insensitively and in
            // full. "System.Drawing" matches a bare "System.Drawing", "C:\lib\System.Drawing"
            // or "C:\lib\System.Drawing.dll", where a ".dll" extension is also accepted.
            bool HaveReference(string reference) => references.Any(
                ar => Path.GetFileName(ar).Equals(reference, StringComparison.OrdinalIgnoreCase)
                    || Path.GetFileName(ar).Equals(reference + ".dll", StringComparison.OrdinalIgnoreCase));

            // Check if WinForms is used by checking for specific assemblies
            var hasWinForms = HaveReference("System.Windows.Forms") || HaveReference("System.Drawing");
            var hasWpf = HaveReference("PresentationCore");

            // Platform overrides always take precedence over generic technology detection
            // because Android/iOS/Catalyst require a completely different GDI+ backend.
            if (targetFramework?.OS != null)
            {
                if (targetFramework.OS.Equals("ios", StringComparison.OrdinalIgnoreCase))
                    return TechnologyEnvironment.iOS;
                if (targetFramework.OS.Equals("maccatalyst", StringComparison.OrdinalIgnoreCase))
                    return TechnologyEnvironment.MacCatalyst;
                if (targetFramework.OS.Equals("android", StringComparison.OrdinalIgnoreCase))
                    return TechnologyEnvironment.Android;
            }

            // The combined case must be tested before the single ones, or a project with both
            // references would be reported as WinForms only.
            if (hasWinForms && hasWpf)
                return TechnologyEnvironment.WpfAndWindowsForms;
            if (hasWinForms)
                return TechnologyEnvironment.WindowsForms;
            if (hasWpf)
                return TechnologyEnvironment.Wpf;

            return TechnologyEnvironment.NetCore;
        }

        /// <summary>
        /// Register references to .NET assemblies (dlls).
        /// </summary>
        /// <param name="extension">Extension of the source file.</param>
        /// <param name="references">A collection of the assembly file paths
        /// or assembly simple file names, as required for example for built-in .NET assemblies.</param>
        /// <param name="technology">Technology environment for the assemblies. Defaults to specified by the
        /// default method overload.</param>
        /// <param name="keepExisting">True to keep existing references, false to remove all already registered
        /// dependencies.</param>
        /// <param name="projectName">Sets the project for which to register dependencies. By default
        /// registers for the root project of the solution.</param>
        public static void RegisterAssemblies(string extension, string[] references,
            TechnologyEnvironment? technology = default, bool keepExisting = false, string projectName = null,
            TargetFramework targetFramework = null)
        {
            // A null array leaves all registrations unchanged, while an empty array still resets
            // default assemblies for the detected technology.
            if (references == null)
                return;
            var solution = GetSolution(extension);
            if (solution == null)
                return;

            // An empty or unknown project name gives a null id, which targets the solution's root
            // project, as described above. A misspelled name therefore quietly affects the root
            // project instead of failing.
            var prj = !string.IsNullOrEmpty(projectName) ? solution.GetProject(projectName) : null;

            var id = prj?.Id;
            // An explicitly passed technology, including DotNet, always skips detection. Detection
            // runs only when the argument is null.
            if (!technology.HasValue)
            {
                technology = DetectTechnologyEnvironmentFromReferences(targetFramework, references);
            }

            // Default assemblies are applied first and the given references are then registered on
            // the returned solution. With keepExisting false, earlier references of the project
            // are replaced rather than merged.
            var sln = solution.WithDefaultAssemblies(technology.Value, keepExisting, id, targetFramework);
            sln.RegisterAssemblies(references, id, targetFramework);
        }

        public static void RegisterProjectReferences(string extension, string[] projectReferences,
            string projectName = null)
        {
            if (projectReferences == null)
                return;
            var solution = GetSolution(extension);
            if (solution == null)
                return;
            var prj = !string.IsNullOrEmpty(projectName) ? solution.GetProject(projectName) : null;
            solution.RegisterProjectReferences(projectReferences, prj?.Id);
        }

        public static void UnregisterAssemblies(string extension,
            TechnologyEnvironment technology = TechnologyEnvironment.WindowsForms,
            string projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;
            var prj = !string.IsNullOrEmpty(projectName) ? solution.GetProject(projectName) : null;
            // Unregistering works by reapplying the defaults for the technology without keeping
            // existing references, so the defaults themselves stay registered. Note the WinForms
            // default.
            solution.WithDefaultAssemblies(technology, false, prj?.Id, null);
        }

        public static void RegisterNamespaces(string extension, string[] namespaces, string projectName = null,
            string rootNamespace = null)
        {
            if (namespaces == null)
                return;
            var solution = GetSolution(extension);
            if (solution == null)
                return;
            var prj = !string.IsNullOrEmpty(projectName) ? solution.GetProject(projectName) : null;
            solution.RegisterNamespaces(namespaces, prj?.Id, rootNamespace);
        }

        /// <summary>
        /// Unregister project references.
        /// </summary>
        public static void UnregisterProjectReferences(string extension, string projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;
            var prj = !string.IsNullOrEmpty(projectName) ? solution.GetProject(projectName) : null;
            // Passing null as the list applies the call to all project references of the target
            // project rather than a chosen subset.
            solution.UnregisterProjectReferences(null, prj?.Id);
        }

        public static void UnregisterProjectReferences(string extension, string[] projectReferences,
            string projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;
            var prj = !string.IsNullOrEmpty(projectName) ? solution.GetProject(projectName) : null;
            solution.UnregisterProjectReferences(projectReferences, prj?.Id);
        }

        public static void UnregisterCode(string extension, string[] files, string projectName = null)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;
            var prj = !string.IsNullOrEmpty(projectName) ? solution.GetProject(projectName) : null;
            solution.UnregisterCodeFiles(files, prj?.Id);
        }

        /// <summary>
        /// Registers an assembly to the current files.
        /// </summary>
        public static void RegisterAssembly(this IScriptEdit edit, string reference)
        {
            var codeEdit = edit as ScriptCodeEdit;
            if (codeEdit == null)
                return;
            if (codeEdit.Lexer is not RoslynParser codeParser)
                return;
            var repository = codeParser.Repository;
            // The repository resolves the reference first; the ReferenceResolve event is raised
            // only when that fails.
            if (repository.RegisterAssembly(reference))
                return;
            if (!OnResolveReference(edit, reference, out var fileName, out var assemblyImage))
                return;
            // When a handler supplies both, the in-memory image wins over the file location. A
            // handled event with neither adds nothing.
            if (assemblyImage != null)
                repository.AddImageReference(assemblyImage);
            else if (!string.IsNullOrEmpty(fileName))
                repository.AddFileReference(fileName);
        }

        /// <summary>
        /// Unregisters an assembly that was added earlier using <see cref="RegisterAssembly(IScriptEdit, string)"/>
        /// or <see cref="RegisterAssemblies(IScriptEdit, string[])"/>.
        /// </summary>
        public static void UnregisterAssembly(this IScriptEdit edit, string reference)
        {
            var codeEdit = edit as ScriptCodeEdit;
            if (codeEdit == null)
                return;
            if (codeEdit.Lexer is not RoslynParser codeParser)
                return;
            codeParser.Repository.UnregisterAssembly(reference);
        }

        /// <summary>
        /// Registers a collection of assemblies to the current files.
        /// </summary>
        public static void RegisterAssemblies(this IScriptEdit edit, string[] references)
        {
            if (references == null)
                return;
            var codeEdit = edit as ScriptCodeEdit;
            if (codeEdit == null)
                return;
            if (codeEdit.Lexer is not RoslynParser codeParser)
                return;
            codeParser.Repository.RegisterAssemblies(references);
        }

        /// <summary>
        /// Unregisters a collection of assemblies,
        /// that were added earlier using w a collection of
        /// <see cref="RegisterAssemblies(IScriptEdit, string[])"/>.
        /// </summary>
        public static void UnregisterAssemblies(this IScriptEdit edit, string[] assemblies)
        {
            if (assemblies == null)
                return;
            var codeEdit = edit as ScriptCodeEdit;
            if (codeEdit == null)
                return;
            if (codeEdit.Lexer is not RoslynParser codeParser)
                return;
            codeParser.Repository.UnregisterAssemblies(assemblies);
        }

        /// <summary>
        /// Registers root namespace and import statements (contents of the vbproj ItemGroup -> Import statements).
        /// </summary>
        public static void RegisterNamespaces(this IScriptEdit edit, string[] namespaces, string rootNamespace = null)
        {
            if (namespaces == null)
                return;
            var codeEdit = edit as ScriptCodeEdit;
            if (codeEdit == null)
                return;
            if (codeEdit.Lexer is not RoslynParser codeParser)
                return;
            codeParser.Repository.RegisterNamespaces(namespaces, rootNamespace);
        }

        /// <summary>
        /// Registers default assemblies for a given environment.
        /// Use this method if <see cref="CsParser"/>/<see cref="VbParser"/> is used externally
        /// (not using <see cref="ScriptCodeEdit"/> ).
        /// </summary>
        /// <param name="keepExisting">True to keep existing references, false to remove all already registered
        /// dependencies.</param>
        /// <param name="technology">Technology environment.</param>
        public static void RegisterDefaultAssemblies(this IScriptEdit edit,
            TechnologyEnvironment technology = TechnologyEnvironment.WindowsForms, bool keepExisting = false)
        {
            var codeEdit = edit as ScriptCodeEdit;
            if (codeEdit == null)
                return;
            if (codeEdit.Lexer is not RoslynParser codeParser)
                return;
            codeParser.Repository.RegisterDefaultAssemblies(technology, keepExisting);
        }

        /// <summary>
        /// Registers a file name with given code text.
        /// </summary>
        public static void RegisterCode(this IScriptEdit edit, string fileName, string text)
        {
            var codeEdit = edit as ScriptCodeEdit;
            if (codeEdit == null)
                return;
            if (codeEdit.Lexer is not RoslynParser codeParser)
                return;
            codeParser.Repository.AddDocument(fileName, text);
        }

        /// <summary>
        /// Unregisters a file that was previously added by
        /// <see cref="RegisterCode(IScriptEdit, string, string)"/>.
        /// </summary>
        public static void UnregisterCode(this IScriptEdit edit, string fileName)
        {
            var codeEdit = edit as ScriptCodeEdit;
            if (codeEdit == null)
                return;
            if (codeEdit.Lexer is not RoslynParser codeParser)
                return;
            codeParser.Repository.RemoveDocument(fileName);
        }

        /// <summary>
        /// Recalculates the snapshot of the current text.
        /// </summary>
        public static void Rescan(this IScriptEdit edit)
        {
            // Any syntax parser is reparsed here, not only Roslyn ones, so XAML editors are
            // rescanned too.
            if (edit is ScriptCodeEdit codeEdit && codeEdit.Lexer is ISyntaxParser parser)
                parser.ReparseText();
        }

        /// <summary>
        /// Sets the fileName of the code and the root project name. Both are required to properly compile unsaved code.
        /// </summary>
        public static void SetFileNameAndProject(this IScriptEdit edit, string fileName, string projectName)
        {
            // The file name is set even when the editor is not a ScriptCodeEdit with a Roslyn
            // parser; the project name is then ignored.
            edit.FileName = fileName;
            if (edit is ScriptCodeEdit codeEdit && codeEdit.Lexer is RoslynParser parser)
            {
                parser.ProjectName = projectName;
                // Script search paths are set only when the parser already has a solution, and
                // they become the script file's own folder, so relative script references resolve
                // next to it.
                var sln = parser.Repository.Solution;
                if (sln != null)
                    switch (Path.GetExtension(fileName).ToLower())
                    {
                        case ".csx":
                            sln.ScriptSearchPaths = [Path.GetDirectoryName(fileName)];
                            break;
                        case ".vbx":
                            sln.ScriptSearchPaths = [Path.GetDirectoryName(fileName)];
                            break;
                    }
            }
        }

        private static IRoslynSolution GetSolution(string extension)
        {
            // The extension must include the leading dot and is matched without regard to case.
            // XAML and any other extension give null, which every public caller treats as a silent
            // no-op.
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
                default:
                    return null;
            }
        }

        private static bool OnResolveReference(this IScriptEdit edit, string reference, out string assemblyLocation,
            out byte[] assemblyImage)
        {
            assemblyLocation = null;
            assemblyImage = null;
            if (ReferenceResolve != null)
            {
                var args = new ResolveReferenceEventArgs(reference);
                ReferenceResolve(edit, args);
                // Only a handler that sets Handled counts; otherwise both outputs stay null and
                // false is returned, even if a location was filled in.
                if (args.Handled)
                {
                    assemblyLocation = args.AssemblyLocation;
                    assemblyImage = args.AssemblyImage;
                    return true;
                }
            }

            return false;
        }

        public class CsScriptParser : CsParser
        {
            /// <summary>
            /// Script parsers share the default script solution instead of the regular one, keeping
            /// script files apart from project code.
            /// </summary>
            public CsScriptParser()
                : base(CsSolution.DefaultScriptSolution)
            {
            }
        }

        public class VbScriptParser : VbParser
        {
            public VbScriptParser()
                : base(VbSolution.DefaultScriptSolution)
            {
            }
        }
    }
}

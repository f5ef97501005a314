/*
 * Compiles a designed form together with its user code into an executable in a per-form temporary
 * directory, and can start that executable. CompileDesignerForm first generates satellite
 * assemblies and resolves references, including those referenced transitively. It then switches
 * the process-wide current directory to the target, so the compiled .resources file and copied
 * assemblies land there, and compiles through a Roslyn provider chosen by language. Finally it
 * either shows the compiler messages or copies non-framework references next to the output. Both
 * the compile step and the start step restore the previous current directory in finally blocks.
 */
namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    using System.IO;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Collections.Specialized;
    using System.Resources;
    using System.Linq;
    using System.Reflection;
    using System.Diagnostics;
    using System;
    using Veldevik.Common;
    using Microsoft.CodeAnalysis;

    /// <summary>
    /// Provides a method to compile and test a designer form.
    /// </summary>
    public static class FormRunner
    {
        /// <summary>
        /// Whether the designer should copy reference DLLs to the output directory.
        /// </summary>
        public static bool CopyReferenceAssemblies = true;

        /// <summary>
        /// Compiles and runs the specified designer form.
        /// </summary>
        /// <param name="source">A form designer data source.</param>
        /// <param name="referencedAssemblies">A list of assembly names to pass to the compiler.</param>
        public static void RunDesignerForm(IFormDesignerDataSource source, DesignerReferencedAssemblies referencedAssemblies)
        {
            // For user code "Form1.vb" this is a "Form1" folder under the temp path, reused by
            // each run.
            string targetDirectory = GetTargetDirectory(source);
            // An empty string comes back on failure, after the errors were shown, so nothing is
            // started.
            string outputPath = CompileDesignerForm(targetDirectory, "testForm.exe", "winexe", source, referencedAssemblies);

            if (!string.IsNullOrEmpty(outputPath))
            {
                string old = Environment.CurrentDirectory;
                // Process.Start runs while the target directory is current; the previous directory
                // is restored even if starting throws.
                Environment.CurrentDirectory = targetDirectory;
                try
                {
                    Process.Start(outputPath);
                }
                finally
                {
                    Environment.CurrentDirectory = old;
                }
            }
        }

        /// <summary>
        /// Compiles the specified designer form.
        /// </summary>
        /// <param name="targetDirectory">The name of the output path.</param>
        /// <param name="outputAssemblyName">The name of the output assembly.</param>
        /// <param name="assemblyTarget">The type of output artifact, for example "winexe".</param>
        /// <param name="source">A form designer data source.</param>
        /// <param name="referencedAssemblies">A list of assembly names to pass to the compiler.</param>
        /// <returns>The full path to the compiled designer form.</returns>
        public static string CompileDesignerForm(string targetDirectory, string outputAssemblyName, string assemblyTarget, IFormDesignerDataSource source, DesignerReferencedAssemblies referencedAssemblies)
        {
            // Satellite assemblies are produced before the current directory changes, using the
            // target directory passed explicitly.
            SatelliteAssembliesGenerator.GenerateAssemblies(source, targetDirectory, outputAssemblyName);

            // The language comes from the user code file's extension and selects the default
            // references, the AssemblyInfo file and the compiler provider.
            Language language = FormFilesUtility.DetectLanguageFromFileName(source.UserCodeFileName);

            IEnumerable<string> references = GetReferences(referencedAssemblies, language);

            string oldDirectory = Environment.CurrentDirectory;
            // This must come before InitializeEmbeddedResources, which writes its .resources file
            // by a relative name, and before CopyReferencedAssemblies, which copies into the
            // current directory.
            Environment.CurrentDirectory = targetDirectory;
            try
            {
                IList<string> backupCleanup = new List<string>();
                // initialize embedded resources
                InitializeEmbeddedResources(source, backupCleanup);

                RoslynScriptProvider cp = CreateRoslynCodeProvider(language);

                // Sources are the designer file, the user code file and a freshly written
                // AssemblyInfo in the form's language; the compiled invariant resources and the
                // manifest text from this assembly's resources are passed along.
                CompileResult results = cp.Compile(
                    targetDirectory,
                    outputAssemblyName,
                    assemblyTarget,
                    true,
                    references.ToList(),
                    new[] { source.DesignerFileName, source.UserCodeFileName, language.Name == "VisualBasic" ? GetVisualBasicAssemblyInfoFilePath(targetDirectory) : GetAssemblyInfoFilePath(targetDirectory) },
                    backupCleanup.ToArray(),
                    GetWin32ManifestContents());

                if (!results.Success)
                {
                    var errors = new StringCollection();

                    // An exception from Compile replaces the diagnostics in the message; otherwise
                    // every non-hidden diagnostic is listed, warnings and info included.
                    if (results.Exception != null)
                    {
                        errors.Add(results.Exception.Message);
                    }
                    else
                    {
                        errors.AddRange(results.Diagnostics.Where(t => (t.Severity != DiagnosticSeverity.Hidden)).Select(error =>
                            {
                                return error.GetMessage();
                            }).ToArray());
                    }

                    MessageBoxHandler.Show("Compiler errors occured:\r\n" + FormRunnerHelper.GetStringCollectionText(errors));
                }
                else
                {
                    if (CopyReferenceAssemblies)
                    {
                        // copy referecned assemblies to the output path
                        DesignerReferencedAssemblies copyAssemblies = referencedAssemblies ??
                            (language.Name == "VisualBasic" ? DesignerReferencedAssemblies.DefaultForVisualBasic : DesignerReferencedAssemblies.DefaultForCSharp);
                        // The null fallback above makes the same default choice as GetReferences,
                        // so this resolver sees the same framework path and search paths the
                        // references were resolved with.
                        var resolver = new AssemblyReferenceResolver(
                            copyAssemblies.SearchPaths,
                            copyAssemblies.FrameworkPath,
                            copyAssemblies.BaseDirectory);

                        // The target directory is still current here, so copies go next to the
                        // compiled output.
                        CopyReferencedAssemblies(resolver, references);
                    }

                    return cp.AssemblyFileName;
                }
            }
            finally
            {
                Environment.CurrentDirectory = oldDirectory;
            }

            // Reached only when compilation fails; RunDesignerForm tests for an empty string.
            return string.Empty;
        }

        public static IEnumerable<string> GetReferences(
            DesignerReferencedAssemblies referencedAssemblies,
            Language language)
        {
            // A null list falls back to the VB defaults for "VisualBasic" and to the C# defaults
            // for every other language name.
            if (referencedAssemblies == null)
            {
                if (language.Name == "VisualBasic")
                {
                    referencedAssemblies = DesignerReferencedAssemblies.DefaultForVisualBasic;
                }
                else
                {
                    referencedAssemblies = DesignerReferencedAssemblies.DefaultForCSharp;
                }
            }

            var resolver = new AssemblyReferenceResolver(referencedAssemblies.SearchPaths, referencedAssemblies.FrameworkPath, referencedAssemblies.BaseDirectory);
            // Names the resolver cannot find come back null or empty and are dropped without a
            // message.
            IEnumerable<string> resolvedReferencedAssemblies = referencedAssemblies.AssemblyNames.
                Select(x => resolver.ResolveReference(x)).
                Where(x => !string.IsNullOrEmpty(x));

            // The first pass keeps one path per file name before the recursive walk.
            string[] assemblies0 = RemoveDuplicateReferences(resolvedReferencedAssemblies).ToArray();

            // The result holds the input paths plus transitive non-framework references, possibly
            // repeated, which is why a second deduplication follows.
            IEnumerable<string> assemblies = AddAllReferencedAssembliesRecursive(resolver, assemblies0);

            return RemoveDuplicateReferences(assemblies).ToArray();
        }

        private static string GetAssemblyInfoFilePath(string tempDirectoryPath)
        {
            // The file is written on each compile, overwriting any earlier copy, and gives the
            // test executable fixed title and version metadata.
            string assmInfoFilePath = Path.Combine(tempDirectoryPath, "AssemblyInfo.cs");

            string codeTemplate = @"
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle(""Test Form"")]
[assembly: AssemblyDescription("""")]
[assembly: AssemblyConfiguration("""")]
[assembly: AssemblyCompany(""Test Company"")]
[assembly: AssemblyProduct(""Test Product"")]
[assembly: AssemblyCopyright(""Copyright (c) 2016-2023 Test Company"")]
[assembly: AssemblyTrademark("""")]
[assembly: AssemblyCulture("""")]
[assembly: AssemblyVersion(""1.0.0.0"")]
[assembly: AssemblyFileVersion(""1.0.0.0"")]
";

            File.WriteAllText(assmInfoFilePath, codeTemplate);

            return assmInfoFilePath;
        }

        /// <summary>
        /// Writes a fixed AssemblyInfo.vb into the target directory, overwriting any earlier copy,
        /// and returns its path for compiling.
        /// </summary>
        private static string GetVisualBasicAssemblyInfoFilePath(string tempDirectoryPath)
        {
            string assmInfoFilePath = Path.Combine(tempDirectoryPath, "AssemblyInfo.vb");

            string codeTemplate = @"
Imports System.Reflection
Imports System.Runtime.CompilerServices
Imports System.Runtime.InteropServices

<Assembly: AssemblyTitle(""Test Form"")>
<Assembly: AssemblyDescription("""")>
<Assembly: AssemblyConfiguration("""")>
<Assembly: AssemblyCompany(""Test Company"")>
<Assembly: AssemblyProduct(""Test Product"")>
<Assembly: AssemblyCopyright(""Copyright (c) 2016-2023 Test Company"")>
<Assembly: AssemblyTrademark("""")>
<Assembly: AssemblyCulture("""")>
<Assembly: AssemblyVersion(""1.0.0.0"")>
<Assembly: AssemblyFileVersion(""1.0.0.0"")>
";

            File.WriteAllText(assmInfoFilePath, codeTemplate);

            return assmInfoFilePath;
        }

        private static string GetTargetDirectory(IFormDesignerDataSource source)
        {
            // The folder is Path.GetTempPath plus the user code file name without extension, and
            // it is created only when absent.
            string parentOutputPath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(source.UserCodeFileName));
            if (!Directory.Exists(parentOutputPath))
            {
                Directory.CreateDirectory(parentOutputPath);
            }
            return parentOutputPath;
        }

        private static string GetEmbeddedResourceName(string baseName, CultureInfo cultureInfo)
        {
            // CultureInfo has no == overload, so this is a reference check against the
            // InvariantCulture instance; otherwise "MyApp.Form1" with de-DE gives
            // "MyApp.Form1.de-DE".
            if (cultureInfo == CultureInfo.InvariantCulture)
            {
                return baseName;
            }

            return baseName + "." + cultureInfo.Name;
        }

        private static void InitializeEmbeddedResources(IFormDesignerDataSource source, IList<string> resources)
        {
            // Only the invariant .resx is compiled here, into "<DesignedClassFullName>.resources"
            // relative to the current directory, which CompileDesignerForm has set to the target.
            string resourcesDllFileName = FormRunnerHelper.CompileFormResources(
                source.GetResourceFileName(CultureInfo.InvariantCulture),
                GetEmbeddedResourceName(source.DesignedClassFullName, CultureInfo.InvariantCulture));

            resources.Add(resourcesDllFileName);
        }

        private static void CopyReferencedAssemblies(AssemblyReferenceResolver resolver, IEnumerable<string> references)
        {
            // Paths that do not exist and framework assemblies are skipped; a failing copy is
            // ignored, so the remaining files are still tried.
            foreach (string reference in references)
            {
                // copy assemblies that are not in the framework path
                if (File.Exists(reference) && !resolver.IsFrameworkAssembly(reference))
                {
                    try
                    {
                        CopyFileIfNewer(reference, Path.Combine(Environment.CurrentDirectory, Path.GetFileName(reference)));
                    }
                    catch
                    {
                    }
                }
            }
        }

        private static void CopyFileIfNewer(string source, string destination)
        {
            FileInfo sourceFile = new FileInfo(source);
            FileInfo destinationFile = new FileInfo(destination);

            if (!sourceFile.Exists)
            {
                return;
            }

            // A copy happens only when the destination is missing or the source is strictly newer
            // by last write time; equal timestamps keep the existing file.
            if (destinationFile.Exists && (sourceFile.LastWriteTime <= destinationFile.LastWriteTime))
            {
                return;
            }

            CopyFile(source, destination);
        }

        private static void CopyFile(string source, string destination)
        {
            // A case-insensitive comparison of the two path strings prevents copying a file onto
            // itself.
            if (string.Compare(source, destination, true) == 0)
            {
                return;
            }

            try
            {
                // Overwrites the destination; errors are swallowed, so callers cannot tell whether
                // a copy happened.
                File.Copy(source, destination, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The returned list starts with every input path, framework ones included.
        /// antiCircularReferenceLookup is shared by all recursion levels and keyed by assembly full
        /// name, so each assembly is walked at most once, even when references form a cycle.
        /// </summary>
        private static IEnumerable<string> AddAllReferencedAssembliesRecursive(AssemblyReferenceResolver resolver, IEnumerable<string> assemblyPaths, HashSet<string> antiCircularReferenceLookup = null)
        {
            if (antiCircularReferenceLookup == null)
            {
                antiCircularReferenceLookup = new HashSet<string>();
            }

            List<string> assemblyList = new List<string>(assemblyPaths);

            foreach (string assemblyPath in assemblyPaths)
            {
                // do not add framework assemblies, they are already in the GAC
                if (resolver.IsFrameworkAssembly(assemblyPath))
                {
                    continue;
                }

                Assembly assembly;
                try
                {
                    // A reflection-only load reads metadata without running code; a path that
                    // fails to load stays in the result but is not walked.
                    assembly = Assembly.ReflectionOnlyLoadFrom(assemblyPath);

                    // An assembly whose full name was already seen is skipped, which ends
                    // recursion when assemblies reference each other.
                    if (antiCircularReferenceLookup.Contains(assembly.FullName))
                    {
                        continue;
                    }

                    antiCircularReferenceLookup.Add(assembly.FullName);
                }
                catch (Exception)
                {
                    continue;
                }

                string searchPath = Path.GetDirectoryName(assemblyPath);

                List<string> referencedAssemblies = new List<string>();

                // resolve references
                foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                {
                    string name = reference.ToString();
                    string path = resolver.ResolveReference(name);

                    // resolution failed
                    if (string.IsNullOrEmpty(path))
                    {
                        // try to resolve again by file name in the referencing assembly's directory
                        path = resolver.ResolveReference(AssemblyNameToFileName(name), searchPath);
                    }

                    // do not add framework assemblies, they are already in the GAC
                    if (!string.IsNullOrEmpty(path) && !resolver.IsFrameworkAssembly(path))
                    {
                        referencedAssemblies.Add(path);
                    }
                }

                // recursion
                if (referencedAssemblies.Any())
                {
                    // Each recursive result begins with its own input paths, so a dependency
                    // referenced by two assemblies can be listed twice even though it is walked
                    // once.
                    assemblyList.AddRange(AddAllReferencedAssembliesRecursive(resolver, referencedAssemblies, antiCircularReferenceLookup));
                }
            }

            return assemblyList;
        }

        private static string AssemblyNameToFileName(string name)
        {
            // Keeps the text before the first comma, or the whole name when there is none; no
            // extension is added.
            int index = name.IndexOf(',');

            string fn;
            if (index == -1)
            {
                fn = name;
            }
            else
            {
                fn = name.Substring(0, index);
            }

            return fn;
        }

        /// <summary>
        /// This is a lazy iterator in which the first path wins per file name, ignoring case:
        /// "C:\x\Foo.dll" followed by "D:\y\foo.DLL" yields only the first.
        /// </summary>
        private static IEnumerable<string> RemoveDuplicateReferences(IEnumerable<string> references)
        {
            // avoid duplicates
            var existingFileNames = new HashSet<string>();

            foreach (string assembly in references)
            {
                string existingFileName = Path.GetFileName(assembly);
                // Contains with a comparer is the LINQ linear search, so matching is
                // case-insensitive even though the set itself uses the default comparer.
                if (!existingFileNames.Contains(existingFileName, StringComparer.OrdinalIgnoreCase))
                {
                    existingFileNames.Add(existingFileName);
                    yield return assembly;
                }
            }
        }

        private static string GetWin32ManifestContents()
        {
            // When the named resource is absent the stream is null, and ?. makes the method return
            // null.
            using (Stream stream = typeof(FormRunner).Assembly.GetManifestResourceStream("Veldevik.FormDesigner.Roslyn.FormRunner.manifest"))
            {
                return stream?.GetAllText();
            }
        }

        private static RoslynScriptProvider CreateRoslynCodeProvider(Language language)
        {
            switch (language.Name)
            {
                case "VisualBasic":
                    return new VisualBasicScriptProvider();
                case "CSharp":
                    return new CSharpScriptProvider();
                default:
                    // Any language name other than "VisualBasic" or "CSharp" throws.
                    throw new Exception(string.Format("Unkwnown language: {0}", language.Name));
            }
        }
    }
}

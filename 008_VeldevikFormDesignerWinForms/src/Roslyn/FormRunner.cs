/*
 * Compiles a designed form and its user code into an executable in a per-form temp folder, and can
 * then launch it. RunDesignerForm picks the folder, and CompileDesignerForm does the work in
 * order: it generates satellite assemblies, detects the language, resolves references plus their
 * non-framework dependencies, compiles the form's resources and an AssemblyInfo file, then
 * compiles through a Roslyn provider. During compilation the process-wide current directory is
 * switched to the target folder, because resource output and reference copying use relative paths,
 * and a finally block restores it. Failures are shown through MessageBoxHandler and signalled by
 * an empty path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Common.Projects.DotNet;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Collections.Specialized;
using System.Globalization;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    /// <summary>
    /// Static class contains methods and properties for compiling and running tests.
    /// </summary>
    public static class FormRunner
    {
        /// <summary>
        /// Gets or sets a value indicating whether referenced assemblies should
        /// be copied to the target directory after the designer form is compiled.
        /// </summary>
        public static bool CopyReferenceAssemblies = true;

        /// <summary>
        /// Compiles and runs main Form of the program. This is useful for tests.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="referencedAssemblies"></param>
        public static void RunDesignerForm(
            IFormDesignerDataSource source,
            DesignerReferencedAssemblies referencedAssemblies)
        {
            // The folder is derived from the user code file name, so repeated runs of the same
            // form reuse and overwrite the same folder.
            string targetDirectory = GetTargetDirectory(source);

            // "winexe" asks for a windowed executable. An empty result means compilation failed
            // and the errors have already been shown.
            string assemblyFileName = CompileDesignerForm(
                targetDirectory,
                "testForm.exe",
                "winexe",
                source,
                referencedAssemblies);

            if (!string.IsNullOrEmpty(assemblyFileName))
            {
                string currentDirectory = Environment.CurrentDirectory;

                // The child process is started while the target folder is current, so it inherits
                // that folder as its working directory and finds the copied references and
                // resources there.
                Environment.CurrentDirectory = targetDirectory;

                try
                {
                    System.Diagnostics.Process.Start(assemblyFileName);
                }
                finally
                {
                    // Environment.CurrentDirectory is shared by the whole process, so it is
                    // restored even when Process.Start throws.
                    Environment.CurrentDirectory = currentDirectory;
                }
            }
        }

        /// <summary>
        /// Compiles main Form of the program. This is useful for tests.
        ///
        /// Returns path to compiled assembly.
        /// </summary>
        /// <param name="targetDirectory"></param>
        /// <param name="outputAssemblyName"></param>
        /// <param name="assemblyTarget"></param>
        /// <param name="source"></param>
        /// <param name="referencedAssemblies"></param>
        public static string CompileDesignerForm(
            string targetDirectory,
            string outputAssemblyName,
            string assemblyTarget,
            IFormDesignerDataSource source,
            DesignerReferencedAssemblies referencedAssemblies)
        {
            try
            {
                // Satellite assemblies are written into the target directory first. Any exception
                // from this step goes to the outer catch and ends in an empty return.
                SatelliteAssembliesGenerator.GenerateAssemblies(
                    source,
                    targetDirectory,
                    outputAssemblyName);

                // The language comes from the user code file's extension. It later selects the
                // AssemblyInfo flavour and the Roslyn provider.
                Language language =
                    FormFilesUtility.DetectLanguageFromFileName(source.UserCodeFileName);

                // References are resolved before the working directory changes. The list includes
                // the recursive non-framework dependencies, already de-duplicated by file name.
                IEnumerable<string> references = GetReferences(
                    referencedAssemblies,
                    language);

                string currentDirectory = Environment.CurrentDirectory;

                // From here on, relative paths point into the target folder: CompileFormResources
                // writes its .resources file by relative name, and CopyReferencedAssemblies copies
                // into Environment.CurrentDirectory.
                Environment.CurrentDirectory = targetDirectory;

                try
                {
                    // After the call this list holds the single compiled .resources file name,
                    // relative to the target folder.
                    IList<string> resources = new List<string>();
                    InitializeEmbeddedResources(source, resources);

                    // An unknown language name throws here, and the outer catch reports it.
                    RoslynScriptProvider scriptProvider = CreateRoslynCodeProvider(language);
                    
                    // Three source files are compiled: the designer file, the user code file and a
                    // freshly written AssemblyInfo. The Win32 manifest is null when the embedded
                    // manifest resource is absent.
                    CompileResult result = scriptProvider.Compile(
                        targetDirectory,
                            outputAssemblyName,
                            assemblyTarget,
                            true,
                            references.ToList(),
                            new[]
                            {
                                source.DesignerFileName,
                                source.UserCodeFileName,
                                language.Name == "VisualBasic" ?
                                    GetVisualBasicAssemblyInfoFilePath(targetDirectory) :
                                    GetAssemblyInfoFilePath(targetDirectory)
                            },
                            resources.ToArray(),
                            GetWin32ManifestContents());

                    // When Exception is set, Diagnostics is default and is never enumerated.
                    // Otherwise only Hidden diagnostics are dropped, so warnings and info messages
                    // appear next to errors.
                    if (!result.Success)
                    {
                        var errors = new StringCollection();

                        if (result.Exception != null)
                        {
                            errors.Add(result.Exception.Message);
                        }
                        else
                        {
                            errors.AddRange(result.Diagnostics
                                .Where(t => t.Severity != Microsoft.CodeAnalysis.DiagnosticSeverity.Hidden)
                                .Select(error => error.GetMessage()).ToArray());
                        }

                        // Messages are joined one per line. Control then leaves the try and falls
                        // through to the empty-string return.
                        MessageBoxHandler.Show("Compiler errors occured:\r\n" +
                            FormRunnerHelper.GetStringCollectionText(errors));
                    }
                    else
                    {
                        // CopyReferenceAssemblies is a process-wide static flag, so changing it
                        // affects every later compile.
                        if (CopyReferenceAssemblies)
                        {
                            // The same references list is used for compiling and copying, so the
                            // executable receives every non-framework dependency found by the
                            // recursive walk. A null set means the language defaults, as in
                            // GetReferences.
                            DesignerReferencedAssemblies copyAssemblies =
                                GetReferencedAssembliesOrDefaults(referencedAssemblies, language);

                            // The second resolver is used only to tell framework assemblies apart,
                            // so that just non-framework files are copied next to the executable.
                            CopyReferencedAssemblies(
                                new AssemblyReferenceResolver(
                                    copyAssemblies.SearchPaths,
                                    copyAssemblies.FrameworkPath,
                                    copyAssemblies.BaseDirectory),
                                references);
                        }
                        // The finally block still restores the current directory before this path
                        // reaches the caller.
                        return scriptProvider.AssemblyFileName;
                    }
                }
                finally
                {
                    Environment.CurrentDirectory = currentDirectory;
                }
            }
            catch (System.Exception exc)
            {
                // Every exception ends here, for example an unsupported runtime for resource
                // compilation, an unknown language or a satellite generation failure, and is
                // reported by message only.
                MessageBoxHandler.Show("Compiler errors occured:\r\n" + exc.Message);
            }
            // An empty string is the single failure signal for both compiler errors and
            // exceptions.
            return string.Empty;
        }

        /// <summary>
        /// Returns references to assemblies for the specified language.
        /// </summary>
        /// <param name="referencedAssemblies"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetReferences(
            DesignerReferencedAssemblies referencedAssemblies,
            Language language)
        {
            // A null set is replaced by the language's default set.
            referencedAssemblies = GetReferencedAssembliesOrDefaults(referencedAssemblies, language);

            AssemblyReferenceResolver resolver = new AssemblyReferenceResolver(
                referencedAssemblies.SearchPaths,
                referencedAssemblies.FrameworkPath,
                referencedAssemblies.BaseDirectory);

            // Names that do not resolve are dropped silently. Duplicates are removed by file name,
            // so "lib\A.dll" followed by "other\a.DLL" keeps only the first.
            string[] resolvedReferences = RemoveDuplicateReferences(
                referencedAssemblies.AssemblyNames
                .Select(x => resolver.ResolveReference(x))
                .Where(x => !string.IsNullOrEmpty(x)))
                .ToArray();

            // Also include assemblies which are referenced by referenced assemblies,
            // excluding all assemblies which are loaded from .NET Framework.
            return RemoveDuplicateReferences(
                AddAllReferencedAssembliesRecursive(
                            resolver,
                            resolvedReferences)).ToArray();
        }

        /// <summary>
        /// Any language name other than "VisualBasic" falls back to the C# defaults. A non-null set
        /// is returned unchanged.
        /// </summary>
        private static DesignerReferencedAssemblies GetReferencedAssembliesOrDefaults(
            DesignerReferencedAssemblies referencedAssemblies,
            Language language)
        {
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

            return referencedAssemblies;
        }

        /// <summary>
        /// The C# AssemblyInfo file; it is rewritten on each compile.
        /// </summary>
        private static string GetAssemblyInfoFilePath(string tempDirectoryPath)
        {
            var assemblyInfoFile = Path.Combine(tempDirectoryPath, "AssemblyInfo.cs");

            // The attribute text is constant, so every compile writes an identical file.
            // WriteAllText overwrites whatever a previous run left.
            var text =
                "\r\n" +
                "using System.Reflection;\r\n" +
                "using System.Runtime.CompilerServices;\r\n" +
                "using System.Runtime.InteropServices;\r\n" +
                "\r\n" +
                "[assembly: AssemblyTitle(\"Test Form\")]\r\n" +
                "[assembly: AssemblyDescription(\"\")]\r\n" +
                "[assembly: AssemblyConfiguration(\"\")]\r\n" +
                "[assembly: AssemblyCompany(\"Veldevik Software\")]\r\n" +
                "[assembly: AssemblyProduct(\"VeldeVik Studio\")]\r\n" +
                "[assembly: AssemblyCopyright(\"Copyright (c) 2016-2025 Veldevik Software\")]\r\n" +
                "[assembly: AssemblyTrademark(\"\")]\r\n" +
                "[assembly: AssemblyCulture(\"\")]\r\n" +
                "[assembly: AssemblyVersion(\"1.0.0.0\")]\r\n" +
                "[assembly: AssemblyFileVersion(\"1.0.0.0\")]\r\n";

            File.WriteAllText(assemblyInfoFile, text);

            return assemblyInfoFile;
        }

        /// <summary>
        /// The Visual Basic AssemblyInfo file; it is rewritten on each compile.
        /// </summary>
        private static string GetVisualBasicAssemblyInfoFilePath(string tempDirectoryPath)
        {
            // Mirrors the C# AssemblyInfo, written with VB Imports and <Assembly: ...> syntax, and
            // chosen when the language name is "VisualBasic".
            var assemblyInfoFile = Path.Combine(tempDirectoryPath, "AssemblyInfo.vb");

            var text =
                "\r\n" +
                "Imports System.Reflection\r\n" +
                "Imports System.Runtime.CompilerServices\r\n" +
                "Imports System.Runtime.InteropServices\r\n" +
                "\r\n" +
                "<Assembly: AssemblyTitle(\"Test Form\")>\r\n" +
                "<Assembly: AssemblyDescription(\"\")>\r\n" +
                "<Assembly: AssemblyConfiguration(\"\")>\r\n" +
                "<Assembly: AssemblyCompany(\"Veldevik Software\")>\r\n" +
                "<Assembly: AssemblyProduct(\"VeldeVik Studio\")>\r\n" +
                "<Assembly: AssemblyCopyright(\"Copyright (c) 2016-2025 Veldevik Software\")>\r\n" +
                "<Assembly: AssemblyTrademark(\"\")>\r\n" +
                "<Assembly: AssemblyCulture(\"\")>\r\n" +
                "<Assembly: AssemblyVersion(\"1.0.0.0\")>\r\n" +
                "<Assembly: AssemblyFileVersion(\"1.0.0.0\")>\r\n";

            File.WriteAllText(assemblyInfoFile, text);

            return assemblyInfoFile;
        }

        /// <summary>
        /// Takes only the file name without extension, so "C:\src\Form1.cs" maps to
        /// "&lt;temp&gt;\Form1". Forms with the same base name in different folders share one
        /// directory.
        /// </summary>
        private static string GetTargetDirectory(IFormDesignerDataSource source)
        {
            string newPath = Path.Combine(Path.GetTempPath(),
                Path.GetFileNameWithoutExtension(source.UserCodeFileName));

            if (!Directory.Exists(newPath))
                Directory.CreateDirectory(newPath);

            return newPath;
        }

        /// <summary>
        /// The culture is compared by reference with CultureInfo.InvariantCulture. For another
        /// culture its name is appended, so "App.Form1" with de-DE becomes "App.Form1.de-DE".
        /// </summary>
        private static string GetEmbeddedResourceName(
            string baseName,
            CultureInfo cultureInfo)
        {
            if (cultureInfo == CultureInfo.InvariantCulture)
                return baseName;

            return baseName + "." + cultureInfo.Name;
        }

        /// <summary>
        /// Only the invariant-culture .resx is compiled here. It is named after the designed
        /// class's full name, the manifest name WinForms' ComponentResourceManager looks up for the
        /// form type.
        /// </summary>
        private static void InitializeEmbeddedResources(
            IFormDesignerDataSource source,
            IList<string> resources)
        {
            // ResXResourceReader is only usable on .NET Framework (or Mono, which runs its API) here;
            // the exception is caught and shown by CompileDesignerForm.
            if (!Consts.IsNetFramework && Type.GetType("Mono.Runtime") == null)
            {
                throw new Exception(
                    "Resource compilation is not supported "
                    + "under .NET Core. Use Scripter instead");
            }

            // The .resources file is written relative to the current directory, which the caller
            // has set to the target folder.
            string resourceFile = FormRunnerHelper.CompileFormResources(
                source.GetResourceFileName(CultureInfo.InvariantCulture),
                GetEmbeddedResourceName(
                    source.DesignedClassFullName,
                    CultureInfo.InvariantCulture)
                    );

            resources.Add(resourceFile);
        }

        /// <summary>
        /// Files keep their own file name and land in the current directory, which
        /// CompileDesignerForm has set to the target folder. References that no longer exist on
        /// disk, or that are framework assemblies, are skipped.
        /// </summary>
        private static void CopyReferencedAssemblies(
            AssemblyReferenceResolver resolver,
            IEnumerable<string> references)
        {
            foreach (string assemblyFileName in references)
            {
                if (File.Exists(assemblyFileName) &&
                    !resolver.IsFrameworkAssembly(assemblyFileName))
                {
                    try
                    {
                        CopyFileIfNewer(
                            assemblyFileName,
                            System.IO.Path.Combine(
                                Environment.CurrentDirectory,
                                System.IO.Path.GetFileName(assemblyFileName)));
                    }
                    catch
                    {
                        // If there's problem with copying the assembly, just
                        // skip the assembly.
                    }
                }
            }
        }

        /// <summary>
        /// The copy happens only when the destination is missing or the source was written strictly
        /// later. Equal timestamps skip it, so an unchanged reference is not rewritten on every
        /// run.
        /// </summary>
        private static void CopyFileIfNewer(string source, string destination)
        {
            System.IO.FileInfo sourceFile = new System.IO.FileInfo(source);
            System.IO.FileInfo destinationFile = new System.IO.FileInfo(destination);

            if (!sourceFile.Exists)
                return;

            if (destinationFile.Exists)
            {
                // A destination that is newer than the source is also left as it is.
                if (sourceFile.LastWriteTime <= destinationFile.LastWriteTime)
                    return;
            }

            CopyFile(source, destination);
        }

        private static void CopyFile(string source, string destination)
        {
            // The paths are compared case-insensitively, so a reference that already lives in the
            // target folder is not copied onto itself, which File.Copy would reject.
            if (string.Compare(source, destination, true) == 0)
                return;

            try
            {
                // overwrite is needed because CopyFileIfNewer reaches this point when an older
                // destination file already exists.
                File.Copy(source, destination, overwrite: true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the specified assemblies together with all non-framework
        /// assemblies they reference, recursively.
        /// </summary>
        /// <param name="resolver"></param>
        /// <param name="assemblyPaths"></param>
        /// <param name="antiCircularReferenceLookup"></param>
        /// <returns></returns>
        private static IEnumerable<string> AddAllReferencedAssembliesRecursive(
            AssemblyReferenceResolver resolver,
            IEnumerable<string> assemblyPaths,
            HashSet<string> antiCircularReferenceLookup = null)
        {
            // A single set is shared by the whole recursion and keyed by assembly full name, so
            // each identity is walked once and reference cycles end.
            if (antiCircularReferenceLookup == null)
                antiCircularReferenceLookup = new HashSet<string>();

            // Every input path is kept in the result, including framework assemblies and files
            // that fail to load. Only their dependencies are skipped.
            var result = new List<string>(assemblyPaths);

            foreach (string assemblyPath in assemblyPaths)
            {
                if (!resolver.IsFrameworkAssembly(assemblyPath))
                {
                    Assembly asm;

                    try
                    {
                        // On .NET Framework a reflection-only load reads references without
                        // running the assembly's code. Other runtimes go through the metadata
                        // loader.
                        if (Consts.IsNetFramework)
                        {
                            asm = Assembly.ReflectionOnlyLoadFrom(assemblyPath);
                        }
                        else
                        {
                            asm = AssemblyMetaDataLoader.LoadAssemblyMetadata(
                                assemblyPath);
                        }
                        // The visited check follows the load, because the identity is known only
                        // after reading metadata. Two different paths to the same assembly
                        // therefore walk it only once.
                        if (antiCircularReferenceLookup.Contains(asm.FullName))
                            continue;
                        else
                            antiCircularReferenceLookup.Add(asm.FullName);
                    }
                    catch (System.Exception)
                    {
                        // A file that cannot be loaded contributes no dependencies, but its own
                        // path is already in the result.
                        continue;
                    }

                    // Used as a fallback lookup folder, so dependencies shipped next to the
                    // referencing assembly are found.
                    string baseDirectory = System.IO.Path.GetDirectoryName(assemblyPath);

                    var references = new List<string>();

                    foreach (AssemblyName reference in asm.GetReferencedAssemblies())
                    {
                        string referenceName = reference.ToString();

                        // The full display name is tried first through the configured search
                        // paths. If that fails, the simple name is looked up in the referencing
                        // assembly's folder.
                        string resolvedReference = resolver.ResolveReference(referenceName);

                        if (string.IsNullOrEmpty(resolvedReference))
                        {
                            resolvedReference = resolver.ResolveReference(
                                    AssemblyNameToFileName(referenceName),
                                    baseDirectory);
                        }

                        // References that resolve to nothing, or to framework assemblies, are not
                        // followed or returned.
                        if (!string.IsNullOrEmpty(resolvedReference) &&
                            !resolver.IsFrameworkAssembly(resolvedReference))
                        {
                            references.Add(resolvedReference);
                        }
                    }

                    if (references.Any())
                    {
                        // Dependencies are appended after their parents, depth first. The same
                        // file can occur more than once, so callers run RemoveDuplicateReferences
                        // on the result.
                        result.AddRange(
                            AddAllReferencedAssembliesRecursive(
                                resolver,
                                references,
                                antiCircularReferenceLookup));
                    }
                }
            }

            return result;
        }

        // AsmName.ToString() returns for example:
        // "Veldevik.Common.v14.Desktop.Winforms.v14, Version=14.8.166.0, Culture=neutral, PublicKeyToken=e4599871b857f579"
        // we need to return "Veldevik.Common.v14.Desktop.Winforms.v14".
        // Such string passed to ResolveReference() will fail to resolve in CanResolveDependent().
        private static string AssemblyNameToFileName(string name)
        {
            int commaIndex = name.IndexOf(',');

            string simpleName;

            if (commaIndex == -1)
                simpleName = name;
            else
                simpleName = name.Substring(0, commaIndex);
            return simpleName;
        }

        /// <summary>
        /// A lazy filter that keeps the first path for each file name and compares names
        /// case-insensitively. "C:\a\Lib.dll" followed by "D:\b\lib.DLL" yields only the first.
        /// Because it is lazy, callers materialise it with ToArray.
        /// </summary>
        private static IEnumerable<string> RemoveDuplicateReferences(
            IEnumerable<string> references)
        {
            var existingFileNames = new HashSet<string>();

            foreach (string reference in references)
            {
                string fileName = System.IO.Path.GetFileName(reference);
                // This is the LINQ Contains overload with a comparer, which scans the set linearly
                // so that case is ignored.
                if (!existingFileNames.Contains(fileName, StringComparer.OrdinalIgnoreCase))
                {
                    existingFileNames.Add(fileName);
                    yield return reference;
                }
            }
        }

        private static string GetWin32ManifestContents()
        {
            using (Stream stream = typeof(FormRunner).Assembly.GetManifestResourceStream(
                "Veldevik.FormDesigner.Roslyn.FormRunner.manifest"))
            {
                // When the resource is missing, stream is null and null is returned; the using
                // block accepts a null resource.
                return stream?.GetAllText();
            }
        }

        /// <summary>
        /// The accepted names match the Language names that the two language services register,
        /// "CSharp" and "VisualBasic". Anything else throws.
        /// </summary>
        private static RoslynScriptProvider CreateRoslynCodeProvider(Language language)
        {
            switch (language.Name)
            {
                case "VisualBasic":
                    return new VisualBasicScriptProvider();
                case "CSharp":
                    return new CSharpScriptProvider();
                default:
                    throw new System.Exception(
                        $"Unkwnown language: {language.Name}");
            }
        }
    }

    internal static class FormRunnerHelper
    {
        /// <summary>
        /// Turns a .resx file into a binary file named "&lt;resourceName&gt;.resources" in the
        /// current directory and returns that relative name. With resourceName "App.Form1" the
        /// result is "App.Form1.resources".
        /// </summary>
        public static string CompileFormResources(
            string resxFileName,
            string resourceName)
        {
            // Compile created .resx file.
            string resourceFileName = $"{resourceName}.resources";

            // Read the resources from the ResX file and write them
            // to the binary resources file.
            using (ResXResourceReader reader = new ResXResourceReader(resxFileName))
            using (ResourceWriter writer = new ResourceWriter(resourceFileName))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    // Keys are cast to string, and values are written as the reader produced them.
                    writer.AddResource((string)entry.Key, entry.Value);
                }

                // Generate writes all added entries to the file before the using blocks dispose
                // the writer and the reader.
                writer.Generate();
            }

            return resourceFileName;
        }

        /// <summary>
        /// Each string is followed by a newline, and an empty collection gives an empty string.
        /// </summary>
        public static string GetStringCollectionText(StringCollection sc)
        {
            var sb = new StringBuilder();
            foreach (string s in sc)
            {
                sb.AppendLine(s);
            }
            return sb.ToString();
        }
    }
}

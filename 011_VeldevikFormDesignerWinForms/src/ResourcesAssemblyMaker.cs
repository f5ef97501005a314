/*
 * Builds a temporary class library that embeds compiled resources from form .resx files together
 * with patched copies of their code files, and returns the DLL's path. Each call first removes
 * generated DLLs and subdirectories left under a fixed folder in the user temp path. It then works
 * in a fresh GUID-named subdirectory. The language and root namespace are taken from the first
 * entry and used for every entry. Resources become binary .resources files and sources are
 * rewritten by LanguageServices; both are handed to the CodeDOM provider. Compile errors raise an
 * exception that carries the compiler output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
    internal static class ResourcesAssemblyMaker
    {
        private const string AssemblyFileExtension = ".dll";
        private const string TempAssemblyDirectoryName = @"Veldevik Form Designer\Generated Resource Assemblies";

        public static string MakeResourcesAssembly(IEnumerable<DesignerAssemblyResources> assemblyResources)
        {
            Check.NonNullOrEmpty(assemblyResources, "assemblyResources");

            var baseTempPath = GetBaseTempPath();
            // Cleanup runs before the new subdirectory is created, so only earlier runs are
            // affected. A DLL that cannot be deleted, for example because it is still loaded, is
            // only traced, and its directory then stays because it is not empty.
            CleanupTempDirectory(baseTempPath);

            var tempDirectoryPath = GetTempSubdirectoryPath(baseTempPath);

            // The name is 32 hex digits plus ".dll".
            var tempFileName = MakeUniqueName() + AssemblyFileExtension;
            var tempFilePath = Path.Combine(tempDirectoryPath, tempFileName);

            // The first entry's code file name decides the language for every entry, including the
            // VB root-namespace option.
            var language = FormFilesUtility.DetectLanguageFromFileName(assemblyResources.First().CodeFilePath);

            var codeProvider = FormFilesUtility.CreateCodeProvider(language, null);

            var rootNamespace = assemblyResources.First().AssemblyRootNamespace;
            var compilerParameters = GetCompilerParameters(tempFilePath, language, rootNamespace);

            // The compiled DLL stays for the caller. The intermediate resource and source files
            // are deleted whether or not compilation succeeds, also when writing one of them fails.
            try
            {
                var generatedResourceFiles = assemblyResources
                    .Select(x => CompileResources(language, tempDirectoryPath, x.ResXFilePath, x.FullClassName, rootNamespace))
                    .ToArray();

                // Each embedded resource is named after its generated file, so the name picked by
                // GetResourceFileName is the one the compiled assembly exposes.
                compilerParameters.EmbeddedResources.AddRange(generatedResourceFiles);

                var patchedSourceFiles = assemblyResources
                    .Select(x => MakePatchedSourceFile(language, x.CodeFilePath, tempDirectoryPath))
                    .ToArray();

                var compileResult = codeProvider.CompileAssemblyFromFile(compilerParameters, patchedSourceFiles);
                // Only entries that are errors count as failure; warnings are ignored.
                if (compileResult.Errors.HasErrors)
                {
                    // The message lists every output line, warnings included.
                    throw new Exception(@"Errors occured while compiling temporary resource assembly:" +
                        GetStringCollectionText(compileResult.Output));
                }
            }
            finally
            {
                // The subdirectory itself is left behind; a later call's CleanupTempDirectory
                // removes it.
                foreach (var file in Directory.GetFiles(tempDirectoryPath).Where(x => Path.GetFileName(x) != tempFileName))
                    TryDeleteTempFile(file);
            }

            return tempFilePath;
        }

        private static void CleanupTempDirectory(string path)
        {
            // Only first-level subdirectories are visited and only their *.dll files are deleted.
            // Directory.Delete is not recursive, so a subdirectory still holding other files
            // throws, and that error is traced and skipped.
            var subdirectories = Directory.GetDirectories(path);
            foreach (var subdirectory in subdirectories)
            {
                var dlls = Directory.GetFiles(subdirectory, "*.dll");
                foreach (var file in dlls)
                    TryDeleteTempFile(file);
                TryDeleteTempDirectory(subdirectory);
            }
        }

        private static string CompileResources(Language language, string tempDirectoryPath,
            string resxFileName, string resourcesClassName, string rootNamespace)
        {
            var resourceFileName = GetResourceFileName(language, resourcesClassName, rootNamespace);
            var resourceFilePath = Path.Combine(tempDirectoryPath, resourceFileName);

            using (var resXReader = new ResXResourceReader(resxFileName))
            {
                // Relative file references inside the .resx are resolved from the .resx's own
                // folder, not from the working directory.
                resXReader.BasePath = Path.GetDirectoryName(resxFileName);
                using (var resWriter = new ResourceWriter(resourceFilePath))
                {
                    foreach (var entry in resXReader.Cast<DictionaryEntry>())
                        resWriter.AddResource((string)entry.Key, entry.Value);

                    resWriter.Generate();
                }
            }

            return resourceFilePath;
        }

        private static string GetResourceFileName(Language language, string resourcesClassName, string rootNamespace)
        {
            return LanguageServices.GetResourceFileName(language, resourcesClassName, rootNamespace);
        }

        private static string GetBaseTempPath()
        {
            var rootTempDirectoryPath = Path.Combine(Path.GetTempPath(), TempAssemblyDirectoryName);
            if (!Directory.Exists(rootTempDirectoryPath))
                Directory.CreateDirectory(rootTempDirectoryPath);

            return rootTempDirectoryPath;
        }

        private static CompilerParameters GetCompilerParameters(string tempFilePath, Language language, string rootNamespace)
        {
            // Every generated assembly references only these three framework libraries.
            var compilerParameters = new CompilerParameters(new[] { "System.Windows.Forms.dll", "System.Drawing.dll", "System.dll" });
            compilerParameters.GenerateExecutable = false;
            compilerParameters.OutputAssembly = tempFilePath;

            // The root namespace is added to the compiler options only for Visual Basic and only
            // when it contains nothing but letters, digits, underscores and dots. "My.App" is
            // passed; "My App" or an empty value adds no option.
            if (language.Name == "VisualBasic" && !string.IsNullOrEmpty(rootNamespace)
                && rootNamespace.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.'))
                compilerParameters.CompilerOptions = "/rootnamespace:" + rootNamespace;

            return compilerParameters;
        }

        private static string GetStringCollectionText(StringCollection sc)
        {
            var sb = new StringBuilder();
            foreach (var line in sc)
                sb.AppendLine(line);

            return sb.ToString();
        }

        private static string GetTempSubdirectoryPath(string baseTempPath)
        {
            var tempDirectoryPath = Path.Combine(baseTempPath, MakeUniqueName());
            if (!Directory.Exists(tempDirectoryPath))
                Directory.CreateDirectory(tempDirectoryPath);

            return tempDirectoryPath;
        }

        private static string MakePatchedSourceFile(Language language, string sourceFilePath, string tempDirectoryPath)
        {
            // A GUID name per file keeps two code files that share a file name from overwriting
            // each other in the temp directory.
            var tempFilePath = Path.Combine(tempDirectoryPath, MakeUniqueName() + FormFilesUtility.GetCodeFileExtension(language));
            var sourceText = File.ReadAllText(sourceFilePath);

            var patchedText = LanguageServices.PatchSourceCode(language, sourceText);

            File.WriteAllText(tempFilePath, patchedText);
            return tempFilePath;
        }

        private static string MakeUniqueName()
        {
            // The "N" format gives 32 hex digits with no hyphens or braces.
            return Guid.NewGuid().ToString("N");
        }

        private static void TryDeleteTempDirectory(string path)
        {
            // Failures are written to Trace and not rethrown, so cleanup never stops the build.
            try
            {
                Directory.Delete(path);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        private static void TryDeleteTempFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }
    }
}

using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.CodeDom.Compiler;

using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Compiles localizable resources into a separate assembly.
    /// </summary>
    internal static class ResourcesAssemblyMaker
    {
        #region Constants
        private const string AssemblyFileExtension = ".dll";
        private const string TempAssemblyDirectoryName =
            @"Veldevik Form Designer\Generated Resource Assemblies";
        #endregion

        /// <summary>
        /// Compiles given resources into a temporary resource assembly.
        /// </summary>
        /// <param name="assemblyResources">Input resources.</param>
        /// <returns>Path to the created satellite assembly.</returns>
        /// <remarks>Caller is expected to delete the file when it is no longer needed.</remarks>
        public static string MakeResourcesAssembly(
            IEnumerable<DesignerAssemblyResources> assemblyResources)
        {
            // The first entry decides both the language and the root namespace for the whole
            // assembly. All entries are expected to share them.
            Check.NonNullOrEmpty(assemblyResources, nameof(assemblyResources));

            var baseTempPath = GetBaseTempPath();

            // Clears out assembly folders left by earlier runs before creating a new one. Files
            // still in use fail to delete and are only traced, so their folder stays.
            CleanupTempDirectory(baseTempPath);

            // Each build gets its own GUID-named folder under the base path, so concurrent builds
            // never share intermediate files.
            var tempDirectoryPath = GetTempSubdirectoryPath(baseTempPath);

            var tempFileName = MakeUniqueName() + AssemblyFileExtension;
            var tempFilePath = Path.Combine(tempDirectoryPath, tempFileName);

            var language = FormFilesUtility.DetectLanguageFromFileName(
                assemblyResources.First().CodeFilePath);
            var provider = FormFilesUtility.CreateCodeProvider(language, null);

            var rootNamespace = assemblyResources.First().AssemblyRootNamespace;
            var compilerParams = GetCompilerParameters(tempFilePath, language, rootNamespace);

            try
            {
                // ToArray forces the resource compilation to happen now. Each .resources file is
                // embedded under the name returned by GetResourceFileName.
                var resFiles = assemblyResources.Select(
                    x => CompileResources(
                        language, tempDirectoryPath, x.ResXFilePath,
                        x.FullClassName, rootNamespace))
                    .ToArray();
                compilerParams.EmbeddedResources.AddRange(resFiles);

                // Source files are patched copies in the temp folder. The originals on disk are never
                // modified.
                var sourceFiles = assemblyResources.Select(
                    x => MakePatchedSourceFile(
                        language, x.CodeFilePath, tempDirectoryPath))
                    .ToArray();

                var results = provider.CompileAssemblyFromFile(
                    compilerParams,
                    sourceFiles);
                
                // Only entries that are errors abort the build; warnings are ignored. The exception
                // carries the full compiler output.
                if (results.Errors.HasErrors)
                {
                    throw new System.Exception(
                        "Errors occured while compiling temporary resource assembly:" +
                        GetStringCollectionText(results.Output));
                }
            }
            finally
            {
                // The intermediate .resources and source files are deleted whether or not
                // compilation succeeded, also when writing one of them failed. Only the output
                // .dll is left for the caller.
                foreach (var item in Directory.GetFiles(tempDirectoryPath))
                {
                    if (Path.GetFileName(item) != tempFileName)
                    {
                        TryDeleteTempFile(item);
                    }
                }
            }
            // The returned assembly sits in this run's subfolder. It is removed by the caller or
            // by the cleanup at the start of the next build.
            return tempFilePath;
        }

        /// <summary>
        /// Deletes files and subdirectories from the specified temp directory.
        /// </summary>
        /// <param name="path">Path to directory to clean.</param>
        private static void CleanupTempDirectory(string path)
        {
            // Only subdirectories are visited, and within them only .dll files are deleted. A
            // folder that still holds other files or a locked assembly fails to delete, and the
            // failure is ignored.
            var dirs = Directory.GetDirectories(path);
            foreach (var dir in dirs)
            {
                var files = Directory.GetFiles(dir, "*" + AssemblyFileExtension);
                foreach (var file in files)
                {
                    TryDeleteTempFile(file);
                }

                TryDeleteTempDirectory(dir);
            }
        }

        /// <summary>
        /// Compiles given resx file into the specified temp directory.
        /// </summary>
        /// <param name="language">Compiled script language.</param>
        /// <param name="tempDirectoryPath">Path to directory to write the result.</param>
        /// <param name="resxFileName">Path to input resx file.</param>
        /// <param name="resourcesClassName">Full typename of the generated resource class.</param>
        /// <param name="rootNamespace">Root namespace of the generated assembly.</param>
        /// <returns>Path to the compiled resources.</returns>
        private static string CompileResources(
            Language language, string tempDirectoryPath, string resxFileName,
            string resourcesClassName, string rootNamespace)
        {
            var resFileName = GetResourceFileName(language, resourcesClassName, rootNamespace);
            var resFilePath = Path.Combine(tempDirectoryPath, resFileName);
            using (var resxReader = new ResXResourceReader(resxFileName))
            {
                // Get resources base path for relative filenames.
                resxReader.BasePath = Path.GetDirectoryName(resxFileName);
                using (var resWriter = new ResourceWriter(resFilePath))
                {
                    foreach (System.Collections.DictionaryEntry entry in resxReader)
                    {
                        resWriter.AddResource((string)entry.Key, entry.Value);
                    }

                    // Generate writes the resource data to the file, and disposing the writer
                    // closes it.
                    resWriter.Generate();
                }
            }

            return resFilePath;
        }

        private static string GetResourceFileName(
            Language language, string resourcesClassName, string rootNamespace)
        {
            return LanguageServices.GetResourceFileName(language, resourcesClassName, rootNamespace);
        }
        
        /// <summary>
        /// Returns the full path of the base directory for temporary resource assemblies.
        /// </summary>
        /// <returns>Full path of the directory.</returns>
        private static string GetBaseTempPath()
        {
            var dir = Path.Combine(Path.GetTempPath(), TempAssemblyDirectoryName);

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            return dir;
        }

        /// <summary>
        /// Initializes the <see cref="CompilerParameters"/> with default values.
        /// </summary>
        /// <param name="tempFilePath">Path to the destination file.</param>
        /// <param name="language">Output source language.</param>
        /// <param name="rootNamespace">Root namespace of the output assembly.</param>
        /// <returns>The initialized compiler parameters.</returns>
        private static CompilerParameters GetCompilerParameters(
            string tempFilePath, Language language, string rootNamespace)
        {
            // Only these three framework assemblies are referenced, so patched code that needs
            // other references will fail to compile.
            var result = new CompilerParameters(new[]
                {
                    "System.Windows.Forms.dll",
                    "System.Drawing.dll",
                    "System.dll"
                })
            {
                GenerateExecutable = false,
                OutputAssembly = tempFilePath
            };
            // The root namespace switch applies only to Visual Basic. It is left out when the
            // namespace is null or empty.
            if (language.Name == "VisualBasic")
            {
                if (!string.IsNullOrEmpty(rootNamespace))
                {
                    result.CompilerOptions = "/rootnamespace:" + rootNamespace;
                }
            }

            return result;
        }

        /// <summary>
        /// Joins the strings of a collection into a text, one per line.
        /// </summary>
        /// <param name="sc">Strings to join.</param>
        /// <returns>The joined text.</returns>
        private static string GetStringCollectionText(System.Collections.Specialized.StringCollection sc)
        {
            var builder = new StringBuilder();
            foreach (var str in sc)
            {
                builder.AppendLine(str);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns the full path to the subdirectory of the provided path where
        /// temp files may be placed.
        /// </summary>
        /// <param name="baseTempPath">Path to the directory.</param>
        /// <returns>Full path of a created subdirectory.</returns>
        private static string GetTempSubdirectoryPath(string baseTempPath)
        {
            var tempDir = Path.Combine(baseTempPath, MakeUniqueName());
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            return tempDir;
        }

        /// <summary>
        /// Copies a source file into a new file with its source code patched.
        /// </summary>
        /// <param name="language">Compiled script language.</param>
        /// <param name="sourceFilePath">Path to the file to copy and modify.</param>
        /// <param name="tempDirectoryPath">Full path of temporary subdirectory.</param>
        /// <returns>Full path to the created file.</returns>
        private static string MakePatchedSourceFile(
             Language language, string sourceFilePath, string tempDirectoryPath)
        {
            // GUID names keep patched copies of sources that share a file name from colliding
            // within the folder.
            var fileName = MakeUniqueName() +
                FormFilesUtility.GetCodeFileExtension(language);
            var filePath = Path.Combine(tempDirectoryPath, fileName);

            var text = File.ReadAllText(sourceFilePath);
            var newText = LanguageServices.PatchSourceCode(language, text);
            
            File.WriteAllText(filePath, newText);

            return filePath;
        }

        
        /// <summary>
        /// Creates a unique name.
        /// </summary>
        /// <returns>Unique name.</returns>
        private static string MakeUniqueName()
        {
            // Format "N" gives 32 hexadecimal digits without hyphens, which is safe to use as a
            // file or folder name.
            return System.Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Tries to delete the specified directory; failures are traced and ignored.
        /// </summary>
        /// <param name="path">Path of directory to delete.</param>
        private static void TryDeleteTempDirectory(string path)
        {
            try
            {
                // Directory.Delete without recursion fails on a folder that is not empty. That
                // error is traced and swallowed.
                Directory.Delete(path);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Failures to delete a file are traced and ignored, so cleanup never masks the real result
        /// or exception.
        /// </summary>
        private static void TryDeleteTempFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }
    }
}

/*
 * Compiles or error-checks typed script files by driving a compiler object created inside a V8
 * engine, which the constructor loads once and later calls reuse. Each public call builds a fresh
 * FileSystemSite and hands it to the script side. The compiler then calls back into the site to
 * find and read files, with host type definitions served by a TypeDefinitionsLoader instead of
 * disk. Resulting diagnostics come back as a script array and are converted into a Diagnostic
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ClearScript.V8;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Common.TypeScript.HostObjects;

namespace Veldevik.Common.TypeScript.Compiler
{
    /// <summary>
    /// Provides TypeScript compilation functionality.
    /// </summary>
    public class TsCompiler : IDisposable
    {
        /// <summary>
        /// File system site.
        /// </summary>
        public class FileSystemSite : IFileSystemSite
        {
            /// <summary>
            /// Reported to the script compiler as its working directory, and nothing else reads it.
            /// </summary>
            readonly string currentDirectory;
            readonly IEnumerable<ITsPreprocessor> preprocessors;
            readonly TypeDefinitionsLoader moduleLoader;

            public FileSystemSite(string currentDirectory, IEnumerable<ITsPreprocessor> preprocessors, TypeDefinitionsLoader moduleLoader)
            {
                this.currentDirectory = currentDirectory;
                this.preprocessors = preprocessors;
                this.moduleLoader = moduleLoader;
            }

            public void writeFile(string fileName, string data)
            {
                System.IO.File.WriteAllText(fileName, data);
            }

            public bool fileExists(string fileName)
            {
                // Modules the loader can supply count as existing even when no such file is on
                // disk.
                if (moduleLoader != null && moduleLoader.CanLoadModule(fileName))
                    return true;
                return System.IO.File.Exists(fileName);
            }

            public string readAllTextFromFile(string fileName)
            {
                // Loader-supplied modules are returned as they are and never pass through the
                // preprocessors.
                if (moduleLoader != null && moduleLoader.CanLoadModule(fileName))
                    return moduleLoader.LoadModule(fileName);

                var text = System.IO.File.ReadAllText(fileName);
                text = Preprocess(fileName, text);
                return text;
            }

            public string getCurrentDirectory()
            {
                // Backslashes become forward slashes, so "C:\out\js" is reported as "C:/out/js".
                return currentDirectory.Replace("\\", "/");
            }

            public string[] readDirectory(string path, string[] extensions, string[] exclude, string[] include, int? depth)
            {
                // Only an unfiltered listing is supported. The include argument is ignored, and
                // GetFiles returns only the files directly in path, without subdirectories.
                if (extensions != null || exclude != null || depth != null)
                    throw new NotSupportedException();

                return System.IO.Directory.GetFiles(path);
            }

            string Preprocess(string fileName, string text)
            {
                // Preprocessors run in sequence order, and each one sees the text the previous one
                // produced. With a null sequence, files are read unchanged.
                if (preprocessors != null)
                    foreach (var preprocessor in preprocessors)
                    {
                        if (preprocessor.CanPreprocess(fileName))
                        {
                            text = preprocessor.Preprocess(fileName, text);
                        }
                    }
                return text;
            }
        }

        readonly ITypeDefinitionsLocator typeDefinitionsLocator;
        readonly HostItemsConfiguration hostItemsConfiguration;
        /// <summary>
        /// Created once per TsCompiler and shared by every CheckErrors and Compile call until
        /// Dispose.
        /// </summary>
        V8ScriptEngine engine;
        /// <summary>
        /// Replaced on every public call, so it always holds the compiler built around the most
        /// recent site.
        /// </summary>
        dynamic compiler;

        public TsCompiler(ITypeDefinitionsLocator typeDefinitionsLocator, HostItemsConfiguration hostItemsConfiguration)
        {
            engine = ParserBundleLoader.Load();
            this.typeDefinitionsLocator = typeDefinitionsLocator;
            this.hostItemsConfiguration = hostItemsConfiguration;
        }

        /// <summary>
        /// Gets diagnostic errors from the typescript files without compiling.
        /// </summary>
        /// <param name="fileNames">TypeScript file paths.</param>
        /// <param name="outputDirectoryPath">Directory for compiled javascript output.</param>
        /// <returns>Diagnostics.</returns>
        public Diagnostic[] CheckErrors(string[] fileNames, string outputDirectoryPath)
        {
            // The directory is created and its path normalized first, so the site's current
            // directory names a real path.
            FileSystemUtility.EnsureDirectoryExists(outputDirectoryPath);
            outputDirectoryPath = PathUtilities.GetExactPath(outputDirectoryPath);

            var siteObject = new FileSystemSite(
                outputDirectoryPath,
                null,
                new TypeDefinitionsLoader(typeDefinitionsLocator, hostItemsConfiguration));

            // The site is created with no preprocessors, so checking sees source text without the
            // host inheritance and cast rewrites.
            compiler = engine.Script.veldevikTsParser.createCompiler(siteObject);

            var diagnostics = compiler.checkErrors(
                fileNames.Select(PathUtilities.GetExactPath).ToArray(),
                outputDirectoryPath);

            // Each element of the script array is converted with Diagnostic.FromJs, keeping the
            // order the compiler reported.
            return ((IEnumerable<Diagnostic>)ParserProxyHelpers.JsArrayToEnumerable(diagnostics,
                new Func<dynamic, Diagnostic>(x => Diagnostic.FromJs(x))))
                .ToArray();
        }

        /// <summary>
        /// Compiles the typescript file and emits the output in the javascript file in output directory.
        /// </summary>
        /// <param name="fileName">TypeScript file path.</param>
        /// <param name="outputDirectoryPath">Directory for compiled javascript output.</param>
        /// <returns>Diagnostics.</returns>
        public Diagnostic[] Compile(string fileName, string outputDirectoryPath)
        {
            FileSystemUtility.EnsureDirectoryExists(outputDirectoryPath);
            outputDirectoryPath = PathUtilities.GetExactPath(outputDirectoryPath);

            var loader = new TypeDefinitionsLoader(
                typeDefinitionsLocator,
                hostItemsConfiguration);

            // Inheritance rewriting runs before cast rewriting on each file, and both parsers
            // share the one loader created above.
            var processors = new ITsPreprocessor[] {
                new RewriteClrClassInheritancePreprocessor(
                    new TsClrInheritanceParser(loader)),
                new RewriteClrHostCastPreprocessor(
                    new TsClrCastParser(loader))
            };

            // The site gets its own loader instance for module lookup, separate from the one the
            // parsers use.
            var siteObject = new FileSystemSite(
                outputDirectoryPath,
                processors,
                new TypeDefinitionsLoader(typeDefinitionsLocator, hostItemsConfiguration));

            compiler = engine.Script.veldevikTsParser.createCompiler(siteObject);

            var diagnostics = compiler.compile(
                fileName,
                outputDirectoryPath);

            return ((IEnumerable<Diagnostic>)ParserProxyHelpers.JsArrayToEnumerable(diagnostics,
                new Func<dynamic, Diagnostic>(x => Diagnostic.FromJs(x))))
                .ToArray();
        }

        public void Dispose()
        {
            // The compiler reference is dropped before the engine that owns it is disposed.
            compiler = null;
            Utilities.Dispose(ref engine);
        }
    }
}

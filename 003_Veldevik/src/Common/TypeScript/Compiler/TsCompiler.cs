/*
 * Type-checks or compiles TypeScript by calling a compiler object exposed as veldevikTsParser
 * inside a V8 engine, then converts the diagnostics it returns into .NET Diagnostic objects. Each
 * call builds a FileSystemSite that the script side calls back into to read, write, probe and list
 * files. The site serves type definitions from a TypeDefinitionsLoader before it turns to the
 * script file loader or the disk, and in Compile it passes loaded source through preprocessors.
 * The engine is created once in the constructor and shared by every call until Dispose. Each
 * call's site is disposed when that call ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Veldevik.Common.TypeScript.Native;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;

namespace Veldevik.Common.TypeScript.Compiler
{
    public class TsCompiler : IDisposable
    {
        private readonly ITypeDefinitionsLocator typeDefinitionsLocator;
        private readonly IScriptFileLoader fileLoader;
        private readonly Veldevik.Common.TypeScript.HostObjects.HostItemsConfiguration hostItemsConfiguration;
        /// <summary>
        /// Not readonly, because Dispose passes it by reference to Utilities.Dispose.
        /// </summary>
        private V8ScriptEngine engine;

        public TsCompiler(ITypeDefinitionsLocator typeDefinitionsLocator, Veldevik.Common.TypeScript.HostObjects.HostItemsConfiguration hostItemsConfiguration, IScriptFileLoader fileLoader)
        {
            // Every later CheckErrors or Compile call reads the veldevikTsParser global from this
            // engine.
            this.engine = Veldevik.Common.TypeScript.Compiler.ParserBundleLoader.Load();
            this.typeDefinitionsLocator = typeDefinitionsLocator;
            this.hostItemsConfiguration = hostItemsConfiguration;
            this.fileLoader = fileLoader;
        }

        /// <summary>
        /// Passes null preprocessors to the site, so source text reaches the script compiler
        /// exactly as it is loaded; each file name is first resolved through GetFilePath.
        /// </summary>
        public Veldevik.Common.TypeScript.Types.Diagnostic[] CheckErrors(string[] fileNames, string outputDirectoryPath)
        {
            Veldevik.Common.TypeScript.Compiler.FileSystemUtility.EnsureDirectoryExists(outputDirectoryPath);
            // The directory is ensured before its exact path is resolved; this resolved form
            // becomes both the site's current directory and the output path given to the script
            // compiler.
            outputDirectoryPath = PathUtilities.GetExactPath(outputDirectoryPath);

            using (var site = new FileSystemSite(outputDirectoryPath, null, new TypeDefinitionsLoader(this.typeDefinitionsLocator, this.hostItemsConfiguration), this.fileLoader))
            {
                dynamic jsParser = engine.Script.veldevikTsParser;
                dynamic jsCompiler = jsParser.createCompiler(site);

                dynamic diagnosticsJs = jsCompiler.checkErrors(fileNames.Select(GetFilePath).ToArray(), outputDirectoryPath);
                // The JS array is mapped item by item through Diagnostic.FromJs, and ToArray runs
                // inside the using block, so conversion finishes before the site is disposed.
                Veldevik.Common.TypeScript.Types.Diagnostic[] diagnostics = ((IEnumerable<Veldevik.Common.TypeScript.Types.Diagnostic>)Veldevik.Common.TypeScript.Native.ParserProxyHelpers.JsArrayToEnumerable(diagnosticsJs, (Func<dynamic, Veldevik.Common.TypeScript.Types.Diagnostic>)(x => Veldevik.Common.TypeScript.Types.Diagnostic.FromJs(x)))).ToArray();

                return diagnostics;
            }
        }

        public Veldevik.Common.TypeScript.Types.Diagnostic[] Compile(string fileName, string outputDirectoryPath)
        {
            Veldevik.Common.TypeScript.Compiler.FileSystemUtility.EnsureDirectoryExists(outputDirectoryPath);
            outputDirectoryPath = PathUtilities.GetExactPath(outputDirectoryPath);

            // This loader feeds only the two parsers below; the site receives its own separately
            // constructed TypeDefinitionsLoader.
            var loader = new TypeDefinitionsLoader(this.typeDefinitionsLocator, this.hostItemsConfiguration);
            // Preprocess applies these in array order, so the cast rewrite sees text already
            // changed by the inheritance rewrite.
            var preprocessors = new ITsPreprocessor[]
                {
                    new RewriteClrClassInheritancePreprocessor(new TsClrInheritanceParser(loader)),
                    new RewriteClrHostCastPreprocessor(new TsClrCastParser(loader)),
                };

            using (var site = new FileSystemSite(outputDirectoryPath, preprocessors, new TypeDefinitionsLoader(this.typeDefinitionsLocator, this.hostItemsConfiguration), this.fileLoader))
            {
                dynamic jsParser = engine.Script.veldevikTsParser;
                dynamic jsCompiler = jsParser.createCompiler(site);

                // As in CheckErrors, the output directory was created and resolved to an exact
                // path above; unlike CheckErrors, the file name is passed on as given.
                dynamic diagnosticsJs = jsCompiler.compile(fileName, outputDirectoryPath);
                Veldevik.Common.TypeScript.Types.Diagnostic[] diagnostics = ((IEnumerable<Veldevik.Common.TypeScript.Types.Diagnostic>)Veldevik.Common.TypeScript.Native.ParserProxyHelpers.JsArrayToEnumerable(diagnosticsJs, (Func<dynamic, Veldevik.Common.TypeScript.Types.Diagnostic>)(x => Veldevik.Common.TypeScript.Types.Diagnostic.FromJs(x)))).ToArray();

                return diagnostics;
            }
        }

        public void Dispose()
        {
            Utilities.Dispose(ref engine);
        }

        /// <summary>
        /// When TryGetExactPath fails, the name goes to the script compiler unchanged rather than
        /// causing an error here.
        /// </summary>
        private string GetFilePath(string fileName)
        {
            string parsedFileName;
            if (PathUtilities.TryGetExactPath(fileName, out parsedFileName))
            {
                return parsedFileName;
            }

            return fileName;
        }

        public class FileSystemSite : IFileSystemSite, IDisposable
        {
            private readonly string currentDirectory;
            private readonly IReadOnlyList<ITsPreprocessor> preprocessors;
            private readonly TypeDefinitionsLoader moduleLoader;
            private readonly IScriptFileLoader fileLoader;
            /// <summary>
            /// Set on the first Dispose so that later calls do nothing.
            /// </summary>
            private bool disposedValue;

            public FileSystemSite(
                string currentDirectory,
                IReadOnlyList<ITsPreprocessor> preprocessors,
                TypeDefinitionsLoader moduleLoader,
                IScriptFileLoader fileLoader)
            {
                this.currentDirectory = currentDirectory;
                this.preprocessors = preprocessors;
                this.moduleLoader = moduleLoader;
                this.fileLoader = fileLoader;
            }

            public void writeFile(string fileName, string data)
            {
                File.WriteAllText(fileName, data);
            }

            public bool fileExists(string fileName)
            {
                // Names the module loader can supply count as existing even when no such file is
                // on disk.
                if (moduleLoader != null && moduleLoader.CanLoadModule(fileName))
                {
                    return true;
                }

                return File.Exists(fileName);
            }

            /// <summary>
            /// Text from the module loader is returned without preprocessing. When a file loader is
            /// set, the disk is never read directly, even if that loader returns null.
            /// </summary>
            public string readAllTextFromFile(string fileName)
            {
                if (moduleLoader != null && moduleLoader.CanLoadModule(fileName))
                {
                    return moduleLoader.LoadModule(fileName);
                }

                string text = null;
                if (fileLoader != null)
                {
                    text = fileLoader.LoadFile(fileName);
                }
                else if (File.Exists(fileName))
                {
                    text = File.ReadAllText(fileName);
                }

                if (text == null)
                {
                    // Reached when the file loader returns null, or when there is no file loader
                    // and the file is absent.
                    throw new InvalidOperationException("Path does not exist: " + fileName);
                }

                text = Preprocess(fileName, text);
                return text;
            }

            public string getCurrentDirectory()
            {
                // A Windows path such as C:\out\js is reported as C:/out/js.
                return this.currentDirectory.Replace("\\", "/");
            }

            public string[] readDirectory(string path, string[] extensions, string[] exclude, string[] include, int? depth)
            {
                // Any extensions, exclude or depth argument throws; otherwise the call lists only
                // the files directly inside path, not those in subdirectories.
                if (extensions != null || exclude != null || depth != null)
                {
                    throw new NotImplementedException();
                }

                return Directory.GetFiles(path);
            }

            #region IDisposable Support

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only preprocessors that implement IDisposable are disposed, and only when disposing
            /// is true; the module loader and file loader are left untouched.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        if (this.preprocessors != null)
                        {
                            foreach (var disposable in this.preprocessors.OfType<IDisposable>())
                            {
                                disposable.Dispose();
                            }
                        }
                    }

                    disposedValue = true;
                }
            }

            /// <summary>
            /// Each preprocessor whose CanPreprocess accepts the file receives the previous one's
            /// output. If only the second of two accepts, the first is skipped, and the second
            /// receives the loaded text unchanged.
            /// </summary>
            private string Preprocess(string fileName, string text)
            {
                if (this.preprocessors != null)
                {
                    foreach (var preprocessor in this.preprocessors)
                    {
                        if (preprocessor.CanPreprocess(fileName))
                        {
                            text = preprocessor.Preprocess(fileName, text);
                        }
                    }
                }

                return text;
            }

            #endregion IDisposable Support
        }
    }
}

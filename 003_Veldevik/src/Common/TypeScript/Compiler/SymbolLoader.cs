/*
 * Wraps a TypeScript symbol loader that the parser bundle builds inside a V8 engine, and serves
 * syntax trees, diagnostics and symbols for a file by calling into it. The constructor loads the
 * engine and stores the locator and configuration provider before RecreateLoader runs, because
 * RecreateLoader reads both. The script reads files through FileSystemSite. That site answers
 * first for the in-memory file being compiled, then for modules the type-definitions loader can
 * supply, and only then reads the disk. Disposing drops the script loader and releases the engine.
 */
using System;
using System.IO;
using Veldevik.Common.TypeScript.HostObjects;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Properties;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript.V8;
using Microsoft.ClearScript;
using Symbol = Veldevik.Common.TypeScript.Types.Symbol;

namespace Veldevik.Common.TypeScript.Compiler
{
    public class SymbolLoader : IDisposable
    {
        private readonly ITypeDefinitionsLocator typeDefinitionsLocator;
        private readonly Func<HostItemsConfiguration> hostItemsConfigurationProvider;
        private FileSystemSite site;
        private V8ScriptEngine engine;
        private TypeDefinitionsLoader typeDefinitionsLoader;
        /// <summary>
        /// Script-side loader object returned by createSymbolLoader; each member call on it is
        /// dispatched dynamically into the engine.
        /// </summary>
        private dynamic loader;

        public SymbolLoader(string fileName, string code, ITypeDefinitionsLocator typeDefinitionsLocator, Func<HostItemsConfiguration> hostItemsConfigurationProvider)
        {
            engine = ParserBundleLoader.Load();
            this.typeDefinitionsLocator = typeDefinitionsLocator;
            this.hostItemsConfigurationProvider = hostItemsConfigurationProvider;
            RecreateLoader(fileName, code);
        }

        ~SymbolLoader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Node GetSyntaxTree(string fileName)
        {
            dynamic sourceFile = loader.getSourceFile(fileName);
            return new Node(sourceFile, sourceFile, null);
        }

        public System.Collections.Generic.IEnumerable<Diagnostic> GetDiagnostics(string fileName)
        {
            dynamic typeErrors = loader.getDiagnostics(fileName);
            // Each JS diagnostic is converted with Diagnostic.FromJs, and the whole sequence then
            // goes through type-check error processing.
            return TsCompilationDiagnosticsService.ProcessTypeCheckErrors(ParserProxyHelpers.JsArrayToEnumerable(typeErrors, new Func<dynamic, Diagnostic>(x => Diagnostic.FromJs(x))));
        }

        public Symbol GetSymbolAtLocation(Node node)
        {
            dynamic symbol = loader.getSymbolAtLocation(node.JsNode);
            // The script yields undefined rather than null when no symbol exists at the node, so
            // that case is mapped to null here.
            if (symbol is Undefined) return null;
            return new Symbol(symbol);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the engine; the finalizer passes false and touches
            // nothing.
            if (disposing)
            {
                loader = null;
                if (engine != null)
                {
                    engine.Dispose();
                    // Clearing the field makes a second Dispose skip the engine.
                    engine = null;
                }
            }
        }

        private void RecreateLoader(string fileName, string code)
        {
            // The configuration provider is optional; when it is null, the type-definitions loader
            // receives a null configuration.
            typeDefinitionsLoader = new TypeDefinitionsLoader(typeDefinitionsLocator, hostItemsConfigurationProvider?.Invoke());
            loader = engine.Script.veldevikTsParser.createSymbolLoader(fileName, site = new FileSystemSite(typeDefinitionsLoader, fileName, code));
        }

        public class FileSystemSite : IFileSystemSite
        {
            private readonly TypeDefinitionsLoader moduleLoader;
            private readonly string fileName;
            private readonly string code;

            public FileSystemSite(TypeDefinitionsLoader moduleLoader, string fileName, string code)
            {
                this.moduleLoader = moduleLoader;
                // The name is stored normalized so it can be compared with normalized incoming
                // paths, letting a path written with the other separator style still match.
                this.fileName = PathUtilities.NormalizePathSeparators(fileName);
                this.code = code;
            }

            public void writeFile(string fileName, string data)
            {
                File.WriteAllText(fileName, data);
            }

            public bool fileExists(string fileName)
            {
                // The compiled file is checked first, so it wins over a module or a disk file with
                // the same name.
                if (this.fileName == PathUtilities.NormalizePathSeparators(fileName)) return true;
                if (moduleLoader.CanLoadModule(fileName)) return true;
                return File.Exists(fileName);
            }

            public string readAllTextFromFile(string fileName)
            {
                if (this.fileName == PathUtilities.NormalizePathSeparators(fileName)) return code;
                if (moduleLoader.CanLoadModule(fileName)) return moduleLoader.LoadModule(fileName);
                return File.ReadAllText(fileName);
            }

            public string getCurrentDirectory()
            {
                return Environment.CurrentDirectory;
            }

            public string[] readDirectory(string path, string[] extensions, string[] exclude, string[] include, int? depth)
            {
                // Any extensions, exclude or depth argument throws; otherwise only the top-level
                // files of path are returned, without filtering by include.
                if (extensions != null || exclude != null || depth != null) throw new NotImplementedException();
                return Directory.GetFiles(path);
            }
        }
    }
}

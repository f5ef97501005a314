/*
 * Connects a script-hosted TypeScript parser to files. The nested site answers the parser's file
 * queries by asking the type definitions loader first and falling back to disk. RecreateParser
 * builds a fresh loader, wraps it in a site and asks the script engine for a parser bound to that
 * site. GetDefinitionResults turns a script array of definitions into DefinitionInfo objects,
 * resolving each file name through disk and then the loader set by RecreateParser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Veldevik.Common.TypeScript.HostObjects;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;

namespace Veldevik.Common.TypeScript.Compiler
{
    public partial class V8Parser : IDisposable
    {
        public class FileSystemSite : IFileSystemSite
        {
            readonly TypeDefinitionsLoader moduleLoader;

            public FileSystemSite(TypeDefinitionsLoader moduleLoader)
            {
                this.moduleLoader = moduleLoader;
            }

            public void writeFile(string fileName, string data)
            {
                File.WriteAllText(fileName, data);
            }

            public bool fileExists(string fileName)
            {
                // A module the loader can serve counts as existing even when no such file is on
                // disk.
                return moduleLoader.CanLoadModule(fileName) || File.Exists(fileName);
            }

            public string readAllTextFromFile(string fileName)
            {
                // When a name is both a loadable module and a disk file, the loader's text wins.
                return moduleLoader.CanLoadModule(fileName)
                    ? moduleLoader.LoadModule(fileName)
                    : File.ReadAllText(fileName);
            }

            public string getCurrentDirectory()
            {
                return Environment.CurrentDirectory;
            }

            public string[] readDirectory(string path, string[] extensions, string[] exclude, string[] include,
                int? depth)
            {
                // Only the path and include arguments are tolerated, and include is ignored; any
                // filter on extensions, exclusions or depth throws rather than returning an
                // unfiltered list.
                if (extensions != null || exclude != null || depth != null)
                {
                    throw new NotImplementedException();
                }

                // Only files directly inside the path are returned, not subdirectories or their
                // contents.
                return Directory.GetFiles(path);
            }
        }

        IEnumerable<DefinitionInfo> GetDefinitionResults(dynamic sourceFile, dynamic definitions)
        {
            // Optional script fields that are Undefined become null. The name field is passed
            // through unchanged.
            var getDefinitionAtPosition =
                new Func<dynamic, DefinitionInfo>(x =>
                    new DefinitionInfo(GetDefinitionEffectiveFileName((string) x.fileName),
                        ParserProxyHelpers.GetTextSpan(x.textSpan),
                        !(x.kind is Undefined) ? new ScriptElementKind(x.kind) : null,
                        x.name,
                        !(x.containerKind is Undefined) ? new ScriptElementKind(x.containerKind) : null,
                        !(x.containerName is Undefined) ? x.containerName : null)
                );

            return ParserProxyHelpers.JsArrayToEnumerable(definitions, getDefinitionAtPosition);
        }

        private void RecreateParser()
        {
            // Each call builds a new loader and calls the configuration provider again. If there
            // is no provider, the loader gets null.
            typeDefinitionsLoader =
                new TypeDefinitionsLoader(typeDefinitionsLocator, hostItemsConfigurationProvider?.Invoke());

            var fileSystemSite = new FileSystemSite(typeDefinitionsLoader);

            // The site shares this loader with GetDefinitionEffectiveFileName, so parser reads and
            // definition file names resolve the same way.
            parser = ((ScriptEngine) engine).Script.veldevikTsParser.createParser(fileSystemSite);
        }

        string GetDefinitionEffectiveFileName(string fileName)
        {
            // A real file on disk keeps its name. Any other name is mapped by the loader.
            return File.Exists(fileName) ? fileName : typeDefinitionsLoader.GetModuleEffectiveFileName(fileName);
        }
    }
}

using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript.V8;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Veldevik.Common.TypeScript.Compiler
{
    /// <summary>
    /// Parses source code for CLR class inheritance.
    /// </summary>
    /// <remarks>
    /// Expected CLR type name patterns: System/Collection/List, System.Collections.List, Array(T), Array&lt;T&gt;.
    /// </remarks>
    public class TsClrInheritanceParser : IDisposable
    {
        private V8ScriptEngine engine;
        private dynamic parser;
        private readonly FileSystemSite fileSystemSite;

        /// <summary>
        /// Initializes a new instance of the <see cref="TsClrInheritanceParser"/> class.
        /// </summary>
        /// <param name="typeDefinitionsLoader">Type definitions loader.</param>
        public TsClrInheritanceParser(TypeDefinitionsLoader typeDefinitionsLoader)
        {
            fileSystemSite = new FileSystemSite(typeDefinitionsLoader);
            engine = ParserBundleLoader.Load();
        }

        /// <summary>
        /// Find CLR class inheritance code spans.
        /// </summary>
        /// <param name="fileName">The file name containing code.</param>
        /// <param name="code">TypeScript code.</param>
        /// <returns>CLR class inheritance code spans.</returns>
        public TextSpan[] FindClrClassInheritanceCodeSpans(string fileName, string code)
        {
            // A fresh script parser is created on every call and replaces the previous one in the
            // field, so only the last one stays referenced.
            parser = engine.Script.veldevikTsParser.createClrInheritanceParser(fileSystemSite);

            // https://blog.scottlogic.com/2021/11/30/clearscript-gotchas.html
            dynamic spans = parser.findClrClassInheritanceCodeSpans(fileName, code);

            // Each JS element is converted by TextSpan.FromJs, and ToArray forces the whole
            // conversion here, while the engine is still alive; a deferred sequence would touch
            // script objects after Dispose.
            return ((IEnumerable<TextSpan>)ParserProxyHelpers.JsArrayToEnumerable(spans, new Func<dynamic, TextSpan>(x => TextSpan.FromJs(x)))).ToArray();
        }

        /// <summary>
        /// Find CLR class inheritance code spans.
        /// </summary>
        /// <param name="fileName">The file name containing code.</param>
        /// <param name="code">TypeScript code.</param>
        /// <returns>CLR class inheritance code spans.</returns>
        public LineAndCharacterSpan[] FindClrClassInheritanceCodeSpans1(string fileName, string code)
        {
            // Unlike the offset variant, no FileSystemSite is passed, so this parser is created
            // without the bundled type definitions or the disk fallback.
            parser = engine.Script.veldevikTsParser.createClrInheritanceParser();

            // https://blog.scottlogic.com/2021/11/30/clearscript-gotchas.html
            dynamic spans = parser.findClrClassInheritanceCodeSpans(fileName, code);

            return ((IEnumerable<LineAndCharacterSpan>)ParserProxyHelpers.JsArrayToEnumerable(spans, new Func<dynamic, LineAndCharacterSpan>(x => LineAndCharacterSpan.FromJs(x)))).ToArray();
        }

        /// <summary>
        /// Releases all the resources.
        /// </summary>
        public void Dispose()
        {
            // The script parser reference is dropped before the engine is disposed, so no script
            // object is held past the engine's lifetime.
            parser = null;

            Utilities.Dispose(ref engine);
        }

        /// <summary>
        /// Implementation of <see cref="IFileSystemSite"/> with <see cref="TypeDefinitionsLoader" /> used
        /// to load 'clr/Strings.d.ts' module.
        /// </summary>
        public class FileSystemSite : IFileSystemSite
        {
            private readonly TypeDefinitionsLoader moduleLoader;

            /// <summary>
            /// Initializes a new instance of the <see cref="FileSystemSite"/> class.
            /// </summary>
            /// <param name="moduleLoader">Module loader.</param>
            public FileSystemSite(TypeDefinitionsLoader moduleLoader)
            {
                this.moduleLoader = moduleLoader;
            }

            /// <inheritdoc/>
            public void writeFile(string fileName, string data)
            {
                File.WriteAllText(fileName, data);
            }

            /// <inheritdoc/>
            public bool fileExists(string fileName)
            {
                // TypeScript parser creates non-existed files when code refers to clr types
                // such as List.d.ts,  Array.d.ts, Collections.d.ts).
                if (moduleLoader.CanLoadModule(fileName))
                {
                    return true;
                }

                return File.Exists(fileName);
            }

            /// <inheritdoc/>
            public string readAllTextFromFile(string fileName)
            {
                if (moduleLoader.CanLoadModule(fileName))
                {
                    return moduleLoader.LoadModule(fileName);
                }

                return File.ReadAllText(fileName);
            }

            /// <inheritdoc/>
            public string getCurrentDirectory()
            {
                // Relative paths from the script side resolve against the process working
                // directory, which can change at run time.
                return Environment.CurrentDirectory;
            }

            /// <inheritdoc/>
            public string[] readDirectory(string path, string[] extensions, string[] exclude, string[] include, int? depth)
            {
                // Only the path and include arguments are tolerated; any extension filter,
                // exclusion or depth limit throws rather than being silently ignored.
                if (extensions != null || exclude != null || depth != null)
                {
                    throw new NotImplementedException();
                }

                // Lists only the top-level files of the directory, without recursing, and ignores
                // include.
                return Directory.GetFiles(path);
            }
        }
    }
}

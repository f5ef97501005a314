/*
 * Hosts a V8 script engine loaded from a parser bundle and asks a script-side parser to find CLR
 * casts in TypeScript source. Each cast comes back as two text spans: the object being cast and
 * the target type. When the script side reads files or checks whether they exist, it goes through
 * FileSystemSite, which serves modules from the type definitions loader first and falls back to
 * the disk. Dispose releases the engine, so FindClrCasts needs the engine still alive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ClearScript.V8;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript;

using Veldevik.Common.TypeScript.Native;

namespace Veldevik.Common.TypeScript.Compiler {
    public class TsClrCastParser : IDisposable {
        V8ScriptEngine engine;
        dynamic parser;

        public class Cast {
            public Cast(TextSpan objectSpan, TextSpan targetTypeSpan) {
                ObjectSpan = objectSpan;
                TargetTypeSpan = targetTypeSpan;
            }
            public TextSpan ObjectSpan { get; private set; }
            public TextSpan TargetTypeSpan { get; private set; }
        }

        public TsClrCastParser(TypeDefinitionsLoader typeDefinitionsLoader) {
            fileSystemSite = new FileSystemSite(typeDefinitionsLoader);
            engine = ParserBundleLoader.Load();
        }

        FileSystemSite fileSystemSite;

        public class FileSystemSite: IFileSystemSite {
            public FileSystemSite(TypeDefinitionsLoader moduleLoader) {
                this.moduleLoader = moduleLoader;
            }
            readonly TypeDefinitionsLoader moduleLoader;

            public void writeFile(string fileName, string data) {
                File.WriteAllText(fileName, data);
            }

            public bool fileExists(string fileName) {
                // Names the loader can serve count as existing even with no file on disk, so type
                // definition modules resolve without physical files.
                if (moduleLoader.CanLoadModule(fileName)) {
                    return true;
                }
                return File.Exists(fileName);
            }

            public string readAllTextFromFile(string fileName) {
                if (moduleLoader.CanLoadModule(fileName)) {
                    return moduleLoader.LoadModule(fileName);
                }
                return File.ReadAllText(fileName);
            }

            public string[] readDirectory(string path, string[] extensions, string[] exclude, string[] include, int? depth) {
                // Only a plain listing is handled: passing extensions, exclude or a depth throws,
                // while include is not checked.
                if (extensions != null || exclude != null || depth != null) throw new NotImplementedException();
                return Directory.GetFiles(path);
            }

            public string getCurrentDirectory() {
                return Environment.CurrentDirectory;
            }
        }

        public Cast[] FindClrCasts(string fileName, string code) {
            // Each call creates a fresh script-side parser bound to fileSystemSite and replaces
            // the one kept from the previous call.
            this.parser = this.engine.Script.veldevikTsParser.createClrCastParser(fileSystemSite);
            var codeSpans = this.parser.findClrCastCodeSpans(fileName, code);
            // Each element of the script array becomes a Cast built from its objectSpan and
            // targetTypeSpan, in the order the parser returned them.
            return ((IEnumerable<Cast>)ParserProxyHelpers.JsArrayToEnumerable(codeSpans, (Func<dynamic, Cast>)(x => new Cast(
                TextSpan.FromJs(x.objectSpan),
                TextSpan.FromJs(x.targetTypeSpan))))).ToArray();
        }

        public void Dispose() {
            // The parser reference is dropped before the engine that owns it is disposed.
            this.parser = null;
            Utilities.Dispose(ref engine);
        }
    }
}

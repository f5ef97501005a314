/*
 * Hosts a JavaScript parser inside a V8 engine and exposes its named documents to .NET code. The
 * constructor loads the engine, stores the locator and host-item provider, then calls
 * RecreateParser. Each document operation forwards to a dynamic call on the script-side parser
 * object. ReparseAllDocuments copies every document out, recreates the parser and replays the
 * copies into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ClearScript.V8;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.HostObjects;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript;
using Document = Veldevik.Common.TypeScript.Types.Document;

namespace Veldevik.Common.TypeScript.Compiler
{
    public partial class V8Parser : IDisposable
    {
        private readonly ITypeDefinitionsLocator typeDefinitionsLocator;

        private readonly Func<HostItemsConfiguration> hostItemsConfigurationProvider;

        private V8ScriptEngine engine;

        private TypeDefinitionsLoader typeDefinitionsLoader;

        /// <summary>
        /// Dynamic, so member names such as replaceDocument resolve at runtime against the script
        /// object, and a misspelled name fails only when called.
        /// </summary>
        private dynamic parser;

        public V8Parser(
            ITypeDefinitionsLocator typeDefinitionsLocator,
            Func<HostItemsConfiguration> hostItemsConfigurationProvider)
        {
            engine = ParserBundleLoader.Load();
            this.typeDefinitionsLocator = typeDefinitionsLocator;
            this.hostItemsConfigurationProvider = hostItemsConfigurationProvider;

            RecreateParser();
        }

        ~V8Parser()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose, the finalizer is suppressed so Dispose(false) does not
            // run a second time.
            GC.SuppressFinalize(this);
        }

        public void ReplaceDocument(string fileName, string text, ScriptKind scriptKind = ScriptKind.Unknown)
        {
            parser.replaceDocument(fileName, text);
        }

        public void RemoveDocument(string fileName)
        {
            parser.removeDocument(fileName);
        }

        public bool HasDocument(string fileName)
        {
            var pair = parser.tryGetDocument(fileName);
            // A missing document can come back as null or as script undefined, and both count as
            // absent.
            return pair != null && !(pair is Undefined);
        }

        public void ReparseAllDocuments()
        {
            // ToArray holds names and text in .NET before RecreateParser replaces the parser
            // object they were read from.
            var documents = this.GetAllDocuments().ToArray();

            this.RecreateParser();

            foreach (var doc in documents)
            {
                this.ReplaceDocument(doc.FileName, doc.Text);
            }
        }

        public void RemoveAllDocuments()
        {
            // The list is copied first so that removing documents does not change the sequence
            // being enumerated.
            foreach (var doc in this.GetAllDocuments().ToArray())
            {
                this.RemoveDocument(doc.FileName);
            }
        }

        public string GetDocumentText(string fileName)
        {
            dynamic pair = parser.tryGetDocument(fileName);
            return pair != null && !(pair is Undefined) ? (string)pair.text : null;
        }

        public IEnumerable<Document> GetAllDocuments()
        {
            return ParserProxyHelpers.JsArrayToEnumerable(
                parser.getAllDocuments(),
                new Func<dynamic, Document>(x => Document.FromJs(x)));
        }

        public Node GetSyntaxTree(string fileName)
        {
            dynamic documentPair = parser.getSourceFile(fileName);
            return new Node(documentPair, documentPair, null);
        }
    }
}

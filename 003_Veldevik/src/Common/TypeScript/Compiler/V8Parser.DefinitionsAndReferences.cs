/*
 * Answers editor-style queries (definitions, references, highlights, signature help) and starts
 * checking or documentation runs by forwarding to the shared `parser` object. Both definition
 * lookups fetch the source file first, then the raw definition output, and combine the two in
 * GetDefinitionResults. The reference, highlight and signature-help queries hand `parser` to
 * static proxy helpers instead of calling it directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;

#nullable enable

namespace Veldevik.Common.TypeScript.Compiler
{
    public partial class V8Parser : IDisposable
    {
        public IEnumerable<DefinitionInfo> GetDefinitionAtPosition(
            string fileName, Point position)
        {
            // Any exception from the parser or from result conversion is swallowed here, so
            // callers get an empty list instead of an error.
            try
            {
                var sourceFile = parser.getSourceFile(fileName);
                // The point's Y is passed before its X, so the parser receives the coordinates in
                // that order.
                var output = parser.getDefinitionAtPosition(fileName, position.Y, position.X);
                return GetDefinitionResults(sourceFile, output);
            }
            catch
            {
                return new List<DefinitionInfo>();
            }
        }

        public IEnumerable<DefinitionInfo> GetDefinitionAtPosition(
            string fileName,int position)
        {
            try
            {
                var sourceFile = parser.getSourceFile(fileName);
                // Uses the flat query, which takes the single integer offset in place of two
                // coordinates.
                var output = parser.getDefinitionAtPositionFlat(
                    fileName, position);
                return GetDefinitionResults(sourceFile, output);
            }

            catch
            {
                // As with the Point overload, failure yields an empty list.
                return new List<DefinitionInfo>();
            }
        }

        public IEnumerable<ReferenceEntry> GetReferencesAtPosition(
            string fileName, Point position)
        {
            return FindReferencesProxy.GetReferencesAtPosition(parser, fileName, position);
        }

        public IEnumerable<DocumentHighlights> GetDocumentHighlights(
            string fileName, Point position)
        {
            return FindReferencesProxy.GetDocumentHighlights(
                parser, fileName, position);
        }

        public IEnumerable<ReferencedSymbol> FindReferences(
            string fileName, Point position)
        {
            return FindReferencesProxy.FindReferences(
                parser, fileName, position);
        }

        public void CreateChecker(string[] fileNames, ScriptKind scriptKind)
        {
            parser.createChecker(fileNames, scriptKind);
        }

        public void GenerateDocumentation(string[] fileNames,
            FormatCodeOptions options)
        {
            parser.generateDocumentation(fileNames, options);
        }

        public SignatureHelpItems? GetSignatureHelpItems(
            string fileName, Point position)
        {
            // The result is nullable, so callers must handle the case where no signature help is
            // produced.
            return SignatureHelpItemsProxy.GetSignatureHelpItems(
                parser, fileName, position);
        }
    }
}

namespace Veldevik.Common.TypeScript.Native
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using Veldevik.Common.TypeScript.Types;
    using Microsoft.ClearScript;

    /// <summary>Represents proxy and helper methods for find references typescript service methods.</summary>
    public static class FindReferencesProxy
    {
        /// <summary>Gets references to specified position in file.</summary>
        /// <param name="parser">Parser object - result of call to new PathParser().</param>
        /// <param name="fileName">The file name where to get references in.</param>
        /// <param name="position">The position in the current file to get references from.</param>
        /// <returns>Array of all found references.</returns>
        public static IEnumerable<ReferenceEntry> GetReferencesAtPosition(dynamic parser, string fileName, Point position)
        {
            // Any script or binding failure, including a missing member on the dynamic result, is
            // swallowed and yields an empty list, so callers never see an exception from here.
            try
            {
                // The script service takes line before column, so the Point is passed as Y (line)
                // then X (column); swapping them queries a different position.
                dynamic info = parser.getReferencesAtPosition(fileName, position.Y, position.X);
                return ParserProxyHelpers.JsArrayToEnumerable(info, new Func<dynamic, ReferenceEntry>(x => GetReferenceEntry(x)));
            }
            catch
            {
                return new List<ReferenceEntry>();
            }
        }

        /// <summary>Gets highlights referenced elements to specified position in file.</summary>
        /// <param name="parser">Parser object - result of call to new PathParser().</param>
        /// <param name="fileName">The file name where to get references in.</param>
        /// <param name="position">The position in the current file to get references from.</param>
        /// <returns>Array of all found references.</returns>
        public static IEnumerable<DocumentHighlights> GetDocumentHighlights(dynamic parser, string fileName, Point position)
        {
            try
            {
                dynamic info = parser.getDocumentHighlights(fileName, position.Y, position.X);
                return ParserProxyHelpers.JsArrayToEnumerable(info, new Func<dynamic, DocumentHighlights>(x => GetDocumentHighlights(x)));
            }
            catch
            {
                return new List<DocumentHighlights>();
            }
        }
        
        /// <summary>Find references.</summary>
        /// <param name="parser">Parser object - result of call to new PathParser().</param>
        /// <param name="fileName">The file name where to get references in.</param>
        /// <param name="position">The position in the current file to get references from.</param>
        /// <returns>Array of all found refererences.</returns>
        public static IEnumerable<ReferencedSymbol> FindReferences(dynamic parser, string fileName, Point position)
        {
            try
            {
                dynamic project = parser.findReferences(fileName, position.Y, position.X);
                Func<dynamic, ReferenceEntry> refFunc = (y) => GetReferenceEntry(y);
                // Each symbol carries its own nested script array of references, converted with
                // the same entry mapping as GetReferencesAtPosition.
                Func<dynamic, ReferencedSymbol> refSymbFunc = (x) => new ReferencedSymbol(GetReferencedSymbolDefinition(x.definition), ParserProxyHelpers.JsArrayToEnumerable(x.references, refFunc));
                return ParserProxyHelpers.JsArrayToEnumerable(project, refSymbFunc);
            }
            catch
            {
                return new List<ReferencedSymbol>();
            }
        }        

        /// <summary>
        /// Maps one script reference object to a ReferenceEntry; expects textSpan, fileName and
        /// isWriteAccess to be present.
        /// </summary>
        private static ReferenceEntry GetReferenceEntry(dynamic x)
        {
            return new ReferenceEntry(
                ParserProxyHelpers.GetTextSpan(x.textSpan),
                x.fileName,
                x.isWriteAccess,
                x.isInString is Undefined ? (bool?)null : (bool)x.isInString);
        }

        private static DocumentHighlights GetDocumentHighlights(dynamic x)
        {
            return new DocumentHighlights(x.fileName, ParserProxyHelpers.GetHighlightSpans(x.highlightSpans));
        }

        /// <summary>
        /// Maps the definition part of one referenced symbol; the span and display parts are
        /// converted by the shared helpers.
        /// </summary>
        private static ReferencedSymbolDefinitionInfo GetReferencedSymbolDefinition(dynamic x)
        {
            return new ReferencedSymbolDefinitionInfo(
                x.fileName,
                ParserProxyHelpers.GetTextSpan(x.textSpan),
                x.kind is Undefined ? (ScriptElementKind)null : new ScriptElementKind(x.kind),
                x.name,
                x.containerKind is Undefined ? (ScriptElementKind)null : new ScriptElementKind(x.containerKind),
                x.containerName,
                ParserProxyHelpers.GetSymbolDisplayParts(x.displayParts));
        }
    }
}

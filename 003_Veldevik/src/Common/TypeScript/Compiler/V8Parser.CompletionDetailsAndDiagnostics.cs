/*
 * Passes requests for completion details and diagnostics on one file to the class's script-side
 * parser, and turns the JavaScript values it returns into .NET objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;

namespace Veldevik.Common.TypeScript.Compiler
{
    public partial class V8Parser : IDisposable
    {
        public CompletionEntryDetails GetCompletionEntryDetails(string fileName, Point position, string name)
        {
            parser.getSourceFile(fileName);
            // The point's Y is passed ahead of its X, so this call depends on that order.
            var result = parser.getCompletionEntryDetails(fileName, position.Y, position.X, name);
            // When the script returns Undefined, the method returns null and builds no object.
            if (result is Undefined) return null;

            return new CompletionEntryDetails(
                result.name,
                new ScriptElementKind(result.kind),
                result.kindModifiers,
                ParserProxyHelpers.GetSymbolDisplayParts(result.displayParts),
                ParserProxyHelpers.GetSymbolDisplayParts(result.documentation),
                ParserProxyHelpers.GetJsDocTags(result.tags));
        }

        public IEnumerable<Diagnostic> GetDiagnostics(string fileName)
        {
            // Any exception from the script call or the conversion is caught, and null is returned
            // instead of a sequence, so callers must check for null.
            try {
            var result = parser.getDiagnostics(fileName);
            return TsCompilationDiagnosticsService.ProcessTypeCheckErrors(
                ParserProxyHelpers.JsArrayToEnumerable(result, new Func<dynamic, Diagnostic>(x => Diagnostic.FromJs(x)))
            );
            } catch { return null; }
        }
    }
}

/*
 * Asks the script parser for hover information at a position in a file and converts the returned
 * script object into a QuickInfo, returning null when there is nothing to show or the call fails.
 */
using System;
using System.Drawing;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;

namespace Veldevik.Common.TypeScript.Compiler
{
    public partial class V8Parser : IDisposable
    {
        public QuickInfo GetQuickInfoAtPosition(string fileName, Point position)
        {
            try
            {
                // Y is passed before X in the parser call.
                dynamic quickInfo = parser.getQuickInfoAtPositionWithName(fileName, position.Y, position.X);

                // An Undefined result means the parser found nothing at this position.
                if (quickInfo is Undefined)
                    return null;

                // These display parts are converted once and then serve both for the display name
                // and for the QuickInfo itself.
                var symbolDisplayPart = ParserProxyHelpers.GetSymbolDisplayParts(quickInfo.displayParts);
                // An undefined qualified name becomes an empty string rather than null.
                return new QuickInfo(
                    new ScriptElementKind(quickInfo.kind), quickInfo.kindModifiers,
                    ParserProxyHelpers.GetDisplayName(symbolDisplayPart),
                    !(quickInfo.qualifiedName is Undefined) ? quickInfo.qualifiedName : string.Empty,
                    ParserProxyHelpers.GetTextSpan(quickInfo.textSpan), symbolDisplayPart, ParserProxyHelpers.GetSymbolDisplayParts(quickInfo.documentation), ParserProxyHelpers.GetJsDocTags(quickInfo.tags));
            }
            catch
            {
                // Any exception, including a member missing from the dynamic result, gives the
                // same null as the no-result case.
                return null;
            }
        }
    }
}

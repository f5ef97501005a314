/*
 * Asks a dynamic TypeScript parser object for signature help at a file position and copies the
 * script result into SignatureHelpItems. Each script item becomes a SignatureHelpItem, and its
 * parameters are converted by GetParameters. Every failure yields null instead of an exception.
 */
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript;

namespace Veldevik.Common.TypeScript.Native
{
    /// <summary>
    /// Provides access to signature help information of the TypeScript parser.
    /// </summary>
    public static class SignatureHelpItemsProxy
    {
        /// <summary>
        /// Gets <see cref="SignatureHelpItems"/> for specified file, position.
        /// </summary>
        /// <param name="parser">Parser object.</param>
        /// <param name="fileName">A file name.</param>
        /// <param name="position">A position.</param>
        /// <returns><see cref="SignatureHelpItems"/> instance.</returns>
        public static SignatureHelpItems GetSignatureHelpItems(
            dynamic parser,
            string fileName,
            Point position)
        {
            try
            {
                // The row (Y) is passed before the column (X), so swapping the point's fields
                // changes which location the parser queries.
                var h = parser.getSignatureHelpItems(
                    fileName, position.Y, position.X);

                // An Undefined result means the parser has no help for that spot, reported the
                // same way as a failure.
                if (h is Undefined)
                {
                    return null;
                }

                // Converts one script item; display-part fields share one helper, and parameters
                // go through GetParameters.
                System.Func<dynamic, SignatureHelpItem> f = (x) => new SignatureHelpItem(
                    ParserProxyHelpers.GetSymbolDisplayParts(x.prefixDisplayParts),
                    ParserProxyHelpers.GetSymbolDisplayParts(x.suffixDisplayParts),
                    ParserProxyHelpers.GetSymbolDisplayParts(x.separatorDisplayParts),
                    ParserProxyHelpers.GetSymbolDisplayParts(x.documentation),
                    GetParameters(x.parameters),
                    ParserProxyHelpers.GetJsDocTags(x.tags),
                    x.isVariadic);

                // The three indices are cast to int; if one is missing or not a number, the
                // conversion throws and the catch returns null.
                var result = new SignatureHelpItems(
                    ParserProxyHelpers.JsArrayToEnumerable(h.items, f),
                    ParserProxyHelpers.GetTextSpan(h.applicableSpan),
                    (int)h.selectedItemIndex,
                    (int)h.argumentIndex,
                    (int)h.argumentCount);

                return result;
            }
            catch
            {
                // Callers therefore only need a null check, whatever went wrong.
                return null;
            }
        }

        private static IEnumerable<SignatureHelpParameter> GetParameters(dynamic parameters)
        {
            // Converts one script parameter into a SignatureHelpParameter; name and isOptional are
            // passed through without conversion.
            System.Func<dynamic, SignatureHelpParameter> f = (x) => new SignatureHelpParameter(
                x.name,
                ParserProxyHelpers.GetSymbolDisplayParts(x.documentation),
                ParserProxyHelpers.GetSymbolDisplayParts(x.displayParts),
                x.isOptional);

            IEnumerable<SignatureHelpParameter> result = ParserProxyHelpers.JsArrayToEnumerable(parameters, f);

            return result;
        }
    }
}

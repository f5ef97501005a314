/*
 * Asks the script-side parser object for completions at a point in a file and turns the returned
 * script entries into CompletionEntry objects, reading optional fields only when they are not
 * Undefined.
 */
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Drawing;

namespace Veldevik.Common.TypeScript.Compiler
{
    /// <summary>
    /// Provides functionality for ts parser via ClearScript.V8 library.
    /// </summary>
    public partial class V8Parser : IDisposable
    {
        public IEnumerable<CompletionEntry> GetCompletionsAtPosition(
            string fileName, Point position)
        {
            try
            {

                // Passes position.Y before position.X to the script call.
                var result = parser.getCompletionsAtPosition(fileName, position.Y, position.X);
                // A script undefined result yields null, unlike the empty list returned on
                // failure.
                if (result is Undefined)
                    return null;

                var entries = result.entries;

                var results = ParserProxyHelpers.JsArrayToEnumerable(entries,
                  (Func<dynamic, CompletionEntry>)(x =>
                  {
                      // Missing insertText or replacementSpan become null, and a missing
                      // isRecommended becomes false.
                      return new CompletionEntry(x.name, x.kind,
                             (!(x.insertText is Undefined)) ? x.insertText : null,
                             !(x.isRecommended is Undefined) ? x.isRecommended : false,
                             !(x.replacementSpan is Undefined) ?
                             ParserProxyHelpers.GetTextSpan(x.replacementSpan) : null);
                  }));

                return results;
            }
            catch (Exception)
            {
                // An exception thrown in the try block, including by the script call, ends as an
                // empty list.
                return new List<CompletionEntry>();
            }
        }
    }
}

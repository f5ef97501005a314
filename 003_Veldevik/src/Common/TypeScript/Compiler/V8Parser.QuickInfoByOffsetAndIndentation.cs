using System;
using System.Dynamic;
using System.Drawing;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;

namespace Veldevik.Common.TypeScript.Compiler
{
    /// <summary>
    /// TypeScript parser based on JavaScriptEngine.
    /// </summary>
    public partial class V8Parser : IDisposable
    {
        /// <summary>
        /// Gets the symbol information at the specified position in a file.
        /// </summary>
        /// <param name="fileName">File name to get symbol information.</param>
        /// <param name="position">Position to get symbol information.</param>
        /// <returns>Symbol information.</returns>
        public QuickInfo GetQuickInfoAtPosition(
            string fileName,
            int position)
        {
            try
            {
                var info = parser.getQuickInfoAtPosition(fileName, position);
                // The script returns undefined when no symbol sits at the position; that maps to
                // null rather than an exception.
                if (info is Microsoft.ClearScript.Undefined)
                    return null;
                var displayParts = ParserProxyHelpers.GetSymbolDisplayParts(info.displayParts);
                var kind = new ScriptElementKind(info.kind);
                var kindModifiers = info.kindModifiers;
                // The display name is derived from the already converted display parts, so those
                // must be converted first.
                var name = ParserProxyHelpers.GetDisplayName(displayParts);
                string qualifiedName;
                // An undefined qualifiedName becomes an empty string so QuickInfo never receives a
                // ClearScript Undefined value; a defined value is passed through unchanged.
                if (info.qualifiedName is Microsoft.ClearScript.Undefined)
                    qualifiedName = string.Empty;
                else
                    qualifiedName = info.qualifiedName;
                var textSpan = ParserProxyHelpers.GetTextSpan(info.textSpan);
                var documentation = ParserProxyHelpers.GetSymbolDisplayParts(info.documentation);
                var tags = ParserProxyHelpers.GetJsDocTags(info.tags);
                var result = new QuickInfo(
                   kind,
                   kindModifiers,
                   name,
                   qualifiedName,
                   textSpan,
                   displayParts,
                   documentation,
                   tags);
                return result;
            }
            catch
            {
                // Any failure, including a script error or a dynamic binding error, yields null,
                // so callers cannot tell failure from no symbol.
                return null;
            }
        }

        /// <summary>
        /// Gets indentation at the specified position in a file.
        /// </summary>
        /// <param name="fileName">File name to get indentation information.</param>
        /// <param name="position">Position to get indentation information.</param>
        /// <returns>The indentation as number of spaces.</returns>
        public int GetIndentationAtPosition(
            string fileName,
            Point position)
        {
            try
            {
                // The script call takes the line (Y) before the column (X); swapping them gives a
                // wrong indentation.
                var result = (int)parser.getIndentationAtPosition(
                    fileName,
                    position.Y,
                    position.X);
                return result;
            }
            catch
            {
                // On any failure the indentation falls back to zero spaces.
                return 0;
            }
        }

        /// <summary>
        /// Gets indentation at the specified position in a file.
        /// </summary>
        /// <param name="fileName">File name to get indentation information.</param>
        /// <param name="position">Position to get indentation information.</param>
        /// <param name="options">Formatting options object</param>
        /// <returns>The indentation as number of spaces.</returns>
        public int GetIndentationAtPosition(
            string fileName,
            Point position,
            FormatCodeOptions options)
        {
            try
            {
                // Same order as the overload above, with the formatting options passed through as
                // the fourth argument.
                var result = (int)parser.getIndentationAtPosition(
                    fileName,
                    position.Y,
                    position.X,
                    options);
                return result;
            }
            catch
            {
                // Failures give zero, the same fallback as the overload without options.
                return 0;
            }
        }
    }
}

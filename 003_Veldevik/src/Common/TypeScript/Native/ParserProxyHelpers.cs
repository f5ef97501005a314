/*
 * Converts dynamic values from a TypeScript language service, reached through ClearScript, into
 * the library's .NET types. Positions travel as a Point whose X is the character and whose Y is
 * the line. Sequences come back as lazy enumerables that read the script array only when iterated.
 * Undefined and null map to an empty sequence or to null, so callers never see Undefined markers.
 * The display-part and span helpers build on JsArrayToEnumerable, and GetDisplayName picks a name
 * from the parts that GetSymbolDisplayParts produces.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common.TypeScript.Types;

namespace Veldevik.Common.TypeScript.Native
{
    internal static class ParserProxyHelpers
    {
        public static Types.TextChangeRange GetTextRange(dynamic textChangeRange) => new Types.TextChangeRange(
            GetTextSpan(textChangeRange.span),
            (int)textChangeRange.newLength);

        public static Types.TextSpan GetTextSpan(dynamic textSpan) => Types.TextSpan.FromJs(textSpan);

        public static int GetPositionOfLineAndCharacter(dynamic sourceFile, Point position) =>
            sourceFile.getPositionOfLineAndCharacter(position.Y, position.X);

        public static Point GetLineAndCharacterOfPosition(dynamic sourceFile, int position)
        {
            var pos = sourceFile.getLineAndCharacterOfPosition(position);
            // The result is built the other way round: character becomes X and line becomes Y,
            // matching what GetPositionOfLineAndCharacter expects.
            return new Point(pos.character, pos.line);
        }

        public static Types.FormatCodeOptions GetFormatCodeOptions(dynamic option) => new Types.FormatCodeOptions(
            option.InsertSpaceAfterCommaDelimiter,
            option.InsertSpaceAfterSemicolonInForStatements,
            option.InsertSpaceBeforeAndAfterBinaryOperators,
            option.InsertSpaceAfterConstructor,
            option.InsertSpaceAfterKeywordsInControlFlowStatements,
            option.InsertSpaceAfterFunctionKeywordForAnonymousFunctions,
            option.InsertSpaceAfterOpeningAndBeforeClosingNonemptyParenthesis,
            option.InsertSpaceAfterOpeningAndBeforeClosingNonemptyBrackets,
            option.InsertSpaceAfterOpeningAndBeforeClosingNonemptyBraces,
            option.InsertSpaceAfterOpeningAndBeforeClosingTemplateStringBraces,
            option.InsertSpaceAfterOpeningAndBeforeClosingJsxExpressionBraces,
            option.InsertSpaceAfterTypeAssertion,
            option.InsertSpaceBeforeFunctionParenthesis,
            option.PlaceOpenBraceOnNewLineForFunctions,
            option.PlaceOpenBraceOnNewLineForControlBlocks,
            option.insertSpaceBeforeTypeAnnotation,
            option.BaseIndentSize,
            option.IndentSize,
            option.TabSize,
            option.NewLineCharacter,
            option.ConvertTabsToSpaces,
            option.IndentStyle);

        /// <summary>
        /// This is an iterator method, so nothing runs, not even the null check, until enumeration
        /// starts. Each step reads length and the element from the live script array by index.
        /// </summary>
        public static IEnumerable<T> JsArrayToEnumerable<T>(dynamic array, Func<dynamic, T> mapping)
        {
            if (array == null || array is Microsoft.ClearScript.Undefined) yield break;
            for (int i = 0; i < array.length; i++)
            {
                yield return mapping(array[i]);
            }
        }

        /// <summary>
        /// Same contract as JsArrayToEnumerable, but it walks the object with foreach, for script
        /// values that enumerate without an indexed length.
        /// </summary>
        public static IEnumerable<T> JsEnumerableToEnumerable<T>(dynamic array, Func<dynamic, T> mapping)
        {
            if (array == null || array is Microsoft.ClearScript.Undefined) yield break;
            foreach (dynamic item in array)
            {
                yield return mapping(item);
            }
        }

        /// <summary>
        /// Undefined becomes null; any other value, null included, goes through a direct cast,
        /// which fails if the runtime type does not match T.
        /// </summary>
        public static T ToNullable<T>(dynamic o) where T : class {
            if (o is Microsoft.ClearScript.Undefined)
            {
                return null;
            }

            return (T)o;
        }

        public static T? ToNullableValue<T>(dynamic o) where T : struct
        {
            if (o is Microsoft.ClearScript.Undefined) return null;
            return (T)o;
        }

        /// <summary>
        /// An Undefined text becomes null rather than an empty sequence, so a tag with no text
        /// stays distinguishable from one with empty text.
        /// </summary>
        public static IEnumerable<JsDocTagInfo> GetJsDocTags(dynamic tags) => JsArrayToEnumerable(tags, new Func<dynamic, JsDocTagInfo>(x => new JsDocTagInfo(
            x.name,
            x.text is Microsoft.ClearScript.Undefined ? null : GetSymbolDisplayParts(x.text))));

        public static string GetDisplayName(IEnumerable<SymbolDisplayPart> parts)
        {
            foreach (var part in parts)
            {
                var kind = part.Kind.Value;
                // && binds tighter than ||, so this matches "keyword" or any kind ending in "Name"
                // other than "className". For kinds className, punctuation, methodName, the
                // methodName text is returned; with no match the result is empty.
                if (kind == "keyword" || kind.EndsWith("Name") && kind != "className")
                {
                    return part.Text;
                }
            }

            return string.Empty;
        }

        public static IEnumerable<SymbolDisplayPart> GetSymbolDisplayParts(dynamic parts) =>
            JsArrayToEnumerable(parts, new Func<dynamic, SymbolDisplayPart>(x => new SymbolDisplayPart(x.text, new SymbolDisplayPartKind(x.kind))));

        public static IEnumerable<TextSpan> GetHighlightSpans(dynamic spans)
        {
            return JsArrayToEnumerable(spans, new Func<dynamic, TextSpan>(x => GetTextSpan(x.textSpan)));
        }

    }
}

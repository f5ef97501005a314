/*
 * Renders TypeScript symbol display parts as text for tooltips, either plain or as HTML with font
 * colors. The collection overload walks the parts in order, uses CanDisplayPart to drop leading
 * separators, a leading keyword, the word method and $private markers, and appends each kept part
 * rendered by the single-part overload.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using Veldevik.Common.TypeScript.Types;

namespace Veldevik.Common.TypeScript
{
    /// <summary>
    /// Extensions for <see cref="SymbolDisplayPart"/>.
    /// </summary>
    public static class SymbolDisplayPartExtensions
    {
        /// <summary>
        /// HTML template for colored text.
        /// </summary>
        internal const string HtmlColor = "<font color={0}>{1}</font>";

        /// <summary>
        /// Converts provided symbol display part to string.
        /// </summary>
        public static string ToDisplayString(this SymbolDisplayPart part, bool useFormatting, Color[] colors)
        {
            if (!useFormatting)
                return part.Text;

            var result = part.Text.ToHtml();
            // colors[0] colors keywords and colors[1] type-like names; a null array, a missing
            // entry or Color.Empty falls back to Blue and Teal.
            var methodColor = colors != null && colors.Length > 0 && colors[0] != Color.Empty ? colors[0] : Color.Blue;
            var typeColor = colors != null && colors.Length > 1 && colors[1] != Color.Empty ? colors[1] : Color.Teal;

            // Function names count as type-like here, so they take the type color.
            if (IsTypeKind(part.Kind))
                return string.Format(HtmlColor, ColorToHtml(typeColor), result);

            if (IsKeywordKind(part.Kind))
                return string.Format(HtmlColor, ColorToHtml(methodColor), result);

            return result;
        }

        /// <summary>
        /// Builds a display string from the list of symbol parts.
        /// </summary>
        public static string ToDisplayString(this IReadOnlyCollection<SymbolDisplayPart> parts, bool useFormatting, Color[] colors)
        {
            if (parts == null)
                return string.Empty;

            var result = new StringBuilder();
            SymbolDisplayPart prev = null;
            foreach (var part in parts)
            {
                // textPresent counts only parts already appended, so suppressed parts do not
                // enable later spaces or punctuation.
                if (CanDisplayPart(part, prev, result.Length > 0))
                    result.Append(part.ToDisplayString(useFormatting, colors));

                // prev is updated even for dropped parts, so the checks look at the previous part
                // in the input, not the previous shown one.
                prev = part;
            }

            return result.ToString();
        }

        /// <summary>
        /// Alpha is dropped; Teal (0, 128, 128) gives "#008080".
        /// </summary>
        private static string ColorToHtml(Color color) => "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");

        private static bool CanDisplayPart(SymbolDisplayPart part, SymbolDisplayPart prev, bool textPresent)
        {
            var canDisplay = true;
            switch (part.Kind.Value)
            {
                case "keyword":
                    // A keyword is hidden only when it is the first part.
                    canDisplay = prev != null;
                    break;
                case "text":
                    // The comparison is case-sensitive, so only the exact text "method" is
                    // dropped.
                    canDisplay = string.Compare(part.Text, "method") != 0;
                    break;
                case "space":
                case "punctuation":
                    canDisplay = textPresent;
                    break;
            }

            // A "." directly after "$private" is dropped too, so the parts "a", ".", "$private",
            // ".", "x" show as "a.x".
            return canDisplay && part.Text != "$private" &&
                (part.Text != "." || prev == null || prev.Text != "$private");
        }

        private static bool IsTypeKind(SymbolDisplayPartKind kind)
        {
            if (kind.Value == SymbolDisplayPartKinds.FunctionName.Value) return true;
            if (kind.Value == SymbolDisplayPartKinds.ClassName.Value) return true;
            if (kind.Value == SymbolDisplayPartKinds.EnumName.Value) return true;
            if (kind.Value == SymbolDisplayPartKinds.ModuleName.Value) return true;
            if (kind.Value == SymbolDisplayPartKinds.AliasName.Value) return true;

            return false;
        }

        private static bool IsKeywordKind(SymbolDisplayPartKind kind)
        {
            if (kind.Value == SymbolDisplayPartKinds.Keyword.Value) return true;
            return false;
        }
    }
}

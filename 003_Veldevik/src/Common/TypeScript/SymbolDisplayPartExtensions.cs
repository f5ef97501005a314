namespace Veldevik.Common.TypeScript;

using Veldevik.Common.TypeScript.Types;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

/// <summary>
/// Contains extension methods for the <see cref="SymbolDisplayPart"/> and <see cref="SymbolDisplayPartKind"/>.
/// </summary>
public static class SymbolDisplayPartExtensions
{
    /// <summary>
    /// {0} takes a "#RRGGBB" color and {1} the text produced by ToHtml.
    /// </summary>
    internal const string HtmlColor = "<font color={0}>{1}</font>";

    /// <summary>
    /// Returns the string representation of this object with formatting.
    /// </summary>
    /// <param name="part">The symbol display part.</param>
    /// <param name="useFormatting">Determines whether use "COLOR" for display parts or not.</param>
    /// <param name="colors">The colors for parts with type <see cref="SymbolDisplayPartKinds.Keyword">Keyword</see> (first element) and type names such as <see cref="SymbolDisplayPartKinds.InterfaceName">InterfaceName</see> (second element).</param>
    public static string ToDisplayString(this SymbolDisplayPart part, bool useFormatting, System.Drawing.Color[] colors)
    {
        // Without formatting, the raw text is returned without passing through ToHtml.
        if (!useFormatting)
        {
            return part.Text;
        }

        string text = part.Text.ToHtml();

        // A null array, a missing element or Color.Empty falls back to Blue for keywords. Type
        // names fall back to Teal in the same way.
        System.Drawing.Color keywordColor = colors != null
            && colors.Length > 0
            && colors[0] != System.Drawing.Color.Empty
            ? colors[0] : System.Drawing.Color.Blue;

        System.Drawing.Color typeNameColor = colors != null
            && colors.Length > 1
            && colors[1] != System.Drawing.Color.Empty
            ? colors[1] : System.Drawing.Color.Teal;

        // The type check comes first, so a kind that matched both checks would get the type-name
        // color.
        if (IsTypeKind(part.Kind))
        {
            return string.Format(HtmlColor, ColorToHtml(typeNameColor), text);
        }
        else if (IsKeywordKind(part.Kind))
        {
            return string.Format(HtmlColor, ColorToHtml(keywordColor), text);
        }

        return text;
    }

    /// <summary>
    /// Returns the string representation of this collection of objects with formatting.
    /// </summary>
    /// <param name="parts">The symbol display parts.</param>
    /// <param name="useFormatting">Determines whether use "COLOR" for display parts or not.</param>
    /// <param name="colors">The colors for parts with type <see cref="SymbolDisplayPartKinds.Keyword">Keyword</see> (first element) and type names such as <see cref="SymbolDisplayPartKinds.InterfaceName">InterfaceName</see> (second element).</param>
    public static string ToDisplayString(this IReadOnlyCollection<SymbolDisplayPart> parts, bool useFormatting, System.Drawing.Color[] colors)
    {
        // A null collection yields an empty string.
        if (parts == null)
        {
            return string.Empty;
        }

        var result = new StringBuilder();
        SymbolDisplayPart prev = null;
        foreach (SymbolDisplayPart part in parts)
        {
            if (CanDisplayPart(part, prev, result.Length > 0))
            {
                result.Append(part.ToDisplayString(useFormatting, colors));
            }

            // prev is updated even for skipped parts, so each decision looks at the raw previous
            // part, not the last one shown.
            prev = part;
        }

        return result.ToString();
    }

    private static string ColorToHtml(System.Drawing.Color color)
    {
        // Alpha is dropped. For example, Teal (R 0, G 128, B 128) becomes "#008080".
        return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
    }

    private static bool CanDisplayPart(SymbolDisplayPart part, SymbolDisplayPart? prev, bool textPresent)
    {
        bool result = true;
        // Kinds are matched by their raw string value. Kinds not listed are kept unless the
        // $private rule below removes them.
        switch (part.Kind.Value)
        {
            case "keyword":
                // A keyword that is the very first part is dropped.
                result = prev != null;
                break;

            case "text":
                // Text parts that are exactly "method" or "property" are removed. The comparison
                // is case-sensitive.
                result = string.Compare(part.Text, "method") != 0 && string.Compare(part.Text, "property") != 0;
                break;

            case "space":
            case "punctuation":
                // Leading spaces and punctuation are skipped until something has been appended.
                result = textPresent;
                break;
        }

        // "$private" parts are never shown, nor a "." right after one. For example, "$private" "."
        // "x" renders as "x".
        return result &&
               part.Text != "$private" &&
               !(part.Text == "." && prev != null && prev.Text == "$private");
    }

    private static bool IsTypeKind(SymbolDisplayPartKind kind)
    {
        // Function names get the type-name color along with class, interface, enum, module and
        // alias names.
        if (kind.Value == SymbolDisplayPartKinds.FunctionName.Value)
        {
            return true;
        }

        if (kind.Value == SymbolDisplayPartKinds.ClassName.Value)
        {
            return true;
        }

        if (kind.Value == SymbolDisplayPartKinds.InterfaceName.Value)
        {
            return true;
        }

        if (kind.Value == SymbolDisplayPartKinds.EnumName.Value)
        {
            return true;
        }

        if (kind.Value == SymbolDisplayPartKinds.ModuleName.Value)
        {
            return true;
        }

        if (kind.Value == SymbolDisplayPartKinds.AliasName.Value)
        {
            return true;
        }

        return false;
    }

    private static bool IsKeywordKind(SymbolDisplayPartKind kind)
    {
        if (kind.Value == SymbolDisplayPartKinds.Keyword.Value)
        {
            return true;
        }

        return false;
    }
}

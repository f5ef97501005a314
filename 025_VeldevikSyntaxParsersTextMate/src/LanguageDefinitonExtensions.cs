/*
 * Extension helpers that split bracket-pair lists into separate open and close character arrays,
 * and map TextMate theme font styles to lexer font styles.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Syntax.Parsers.TextMate;

public static class LanguageDefinitonExtensions
{
    public static char[] ToOpenBrackets(
        this IList<char>[] pairs)
    {
        IList<char> chars = new List<char>();
        foreach (IList<char> chr in pairs)
        {
            // Entries that do not hold exactly two items are skipped. ToCloseBrackets skips the
            // same entries, so index i of both arrays forms one pair.
            if (chr.Count == 2)
                chars.Add(chr[0]);
        }

        return chars.ToArray();
    }

    public static char[] ToCloseBrackets(
        this IList<char>[] pairs)
    {
        IList<char> chars = new List<char>();
        foreach (IList<char> chr in pairs)
        {
            if (chr.Count == 2)
                chars.Add(chr[1]);
        }

        return chars.ToArray();
    }

    public static char[] ToOpenBrackets(
        this IList<string>[] pairs)
    {
        IList<char> chars = new List<char>();
        foreach (IList<string> chr in pairs)
        {
            // Only the first character of each string is kept, so a pair "begin"/"end" yields 'b'
            // and 'e'. An empty string makes First() throw.
            if (chr.Count == 2)
                chars.Add(chr[0].First());
        }

        return chars.ToArray();
    }

    public static char[] ToCloseBrackets(
        this IList<string>[] pairs)
    {
        IList<char> chars = new List<char>();
        foreach (IList<string> chr in pairs)
        {
            if (chr.Count == 2)
                chars.Add(chr[1].First());
        }

        return chars.ToArray();
    }

    public static Lexer.LexFontStyle ToFontStyle(this TextMateSharp.Themes.FontStyle fontStyle)
    {
        Lexer.LexFontStyle result = Lexer.LexFontStyle.Normal;
        // NotSet maps to Normal before any flag is tested. Otherwise each set flag is OR'd in, so
        // Bold|Underline gives Bold|Underline.
        if (fontStyle == TextMateSharp.Themes.FontStyle.NotSet)
            return result;
        if ((fontStyle & TextMateSharp.Themes.FontStyle.Bold) != 0)
            result |= Lexer.LexFontStyle.Bold;
        if ((fontStyle & TextMateSharp.Themes.FontStyle.Italic) != 0)
            result |= Lexer.LexFontStyle.Italic;
        if ((fontStyle & TextMateSharp.Themes.FontStyle.Strikethrough) != 0)
            result |= Lexer.LexFontStyle.StrikeOut;
        if ((fontStyle & TextMateSharp.Themes.FontStyle.Underline) != 0)
            result |= Lexer.LexFontStyle.Underline;
        return result;
    }
}

/*
 * Converts TextMate-style language snippets into code snippets for a completion provider.
 * FillMembers builds one snippet per named entry and passes its body lines to AppendSnippetCode.
 * AppendSnippetCode registers a literal for each ${n:name} placeholder and rewrites the
 * placeholder into the $name$ form that the snippet's "$" delimiter marks. All literals of a
 * snippet share its first declaration, which is created when the first placeholder is found.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TextMateSharp.Grammars;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.TextMate;

/// <summary>
/// Defines code snippet extension methods.
/// </summary>
public static class CodeSnippetExtensions
{
    private const string DelimStr = "dummydelim";

    /// <summary>
    /// Fills with data from the passed language snippet.
    /// </summary>
    public static void FillMembers(this ICodeSnippetsProvider provider,
        LanguageSnippets languageSnippets, int imageIndex)
    {
        foreach (var item in languageSnippets.Snippets.Keys)
        {
            var ls = languageSnippets.Snippets[item];
            // Entries without a body are skipped and add nothing to the provider.
            if (ls.Body is null)
                continue;
            var cs = new CodeSnippet();
            cs.Header.Title = item;
            cs.Header.Shortcut = item;
            cs.Header.Description = ls.Description;

            var sb = new StringBuilder();

            AppendSnippetCode(sb, cs, ls.Body);

            cs.Code.Code = sb.ToString();
            // Matches the $name$ form that AppendSnippetCode writes for each rewritten
            // placeholder.
            cs.Code.Delimiter = "$";
            cs.ImageIndex = imageIndex;
            provider.Add(cs);
        }
    }

    /// <summary>
    /// Appends text snippet and literal declarations to the code snippet.
    /// </summary>
    private static void AppendSnippetCode(StringBuilder sb, CodeSnippet snippet, string[] code)
    {
        foreach (var untransformedText in code)
        {
            // Every "$0" is removed before matching. Only placeholders whose default is letters
            // alone, as in ${1:name}, become literals; forms such as ${1} or ${1:a_b} stay as
            // written.
            string replaced = untransformedText.Replace("$0", string.Empty);
            string pattern = @"(\$\{[0-9]+:)([A-Za-z]+)(\})";
            MatchCollection matches = new Regex(pattern,
                RegexOptions.Compiled |
                RegexOptions.Singleline).Matches(replaced);
            if (matches is not null)
            {
                foreach (Match match in matches)
                {
                    if (match.Success && match.Groups is not null && match.Groups.Count > 2)
                    {
                        // Every literal goes into the first declaration, which is added only when
                        // the snippet has none yet.
                        ICodeSnippetDeclaration declaration = (snippet.Declarations.Count == 0) ?
                        snippet.Declarations.AddDeclaration() : snippet.Declarations[0];

                        string id = match.Groups[2].Value;
                        // IDs are compared case-insensitively, so ${1:i} followed later by ${2:I}
                        // adds one literal "i", whose default is its own name.
                        var declarations = declaration.Literals.Where(e => 
                            string.Compare(e.ID, id, StringComparison.CurrentCultureIgnoreCase) == 0);
                        if (!declarations.Any())
                        {
                            var newLiteral = new CodeSnippetLiteral();
                            newLiteral.ID = id;
                            newLiteral.Default = id;
                            declaration.Literals.Add(newLiteral);
                        }
                    }
                }
            }

            // The replacement goes through the marker so that the replacement pattern holds no
            // literal "$", which Regex.Replace would read as substitution syntax. For example,
            // "for (${1:i} = 0)" becomes "for ($i$ = 0)".
            replaced = Regex.Replace(replaced, pattern, $"{DelimStr}$2{DelimStr}");
            replaced = replaced.Replace(DelimStr, "$");
            sb.AppendLine(replaced);
        }
    }
}

/*
 * Immutable edit that replaces the text in Span with NewText.
 */
using System;

namespace Veldevik.Common.TypeScript.Types;

public class TextChange
{
    public TextChange(TextSpan span, string newText)
    {
        Span = span;
        NewText = newText;
    }

    public TextSpan Span { get; }
    public string NewText { get; }
}

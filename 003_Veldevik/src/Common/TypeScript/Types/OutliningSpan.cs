/*
 * Immutable pair of a display name and the text span it labels.
 */
using System;

namespace Veldevik.Common.TypeScript.Types;

public class OutliningSpan
{
    public OutliningSpan(string displayName, TextSpan span)
    {
        DisplayName = displayName;
        Span = span;
    }

    public string DisplayName { get; }
    public TextSpan Span { get; }
}

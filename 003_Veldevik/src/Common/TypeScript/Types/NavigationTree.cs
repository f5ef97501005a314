/*
 * Immutable navigation tree node: label, kind, modifiers, source spans and optional child nodes of
 * the same type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class NavigationTree
    {
        public NavigationTree(
            string text, ScriptElementKind kind, string kindModifiers, IEnumerable<TextSpan> spans,
            IEnumerable<NavigationTree> childItems)
        {
            // text must be non-null; spans too, since ToArray throws on null.
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            Text = text;
            Spans = spans.ToArray();
            Kind = kind;
            KindModifiers = kindModifiers;
            // Null children stay null; otherwise the sequence is copied, so each level holds its
            // own array.
            ChildItems = childItems == null
                ? null
                : childItems.ToArray();
        }

        public string Text { get; }

        public ScriptElementKind Kind { get; }

        public string KindModifiers { get; }

        public TextSpan[] Spans { get; }

        public NavigationTree[] ChildItems { get; }
    }
}

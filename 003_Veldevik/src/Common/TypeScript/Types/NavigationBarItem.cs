/*
 * Immutable navigation bar node: label, kind, spans, optional children and display hints;
 * ContainsPosition tests a position against its spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class NavigationBarItem
    {
        public NavigationBarItem(
            string text, ScriptElementKind kind, string kindModifiers, IEnumerable<TextSpan> spans,
            IEnumerable<NavigationBarItem> childItems, int indent, bool bolded, bool grayed)
        {
            // text is the only argument checked explicitly; a null spans also throws, from
            // ToArray.
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            Text = text;
            Spans = spans.ToArray();
            Kind = kind;
            KindModifiers = kindModifiers;
            // Null children stay null rather than becoming an empty array, so tree walks must
            // check for null.
            ChildItems = childItems == null
                ? null
                : childItems.ToArray();
            Indent = indent;
            Bolded = bolded;
            Grayed = grayed;
        }

        public string Text { get; }

        public ScriptElementKind Kind { get; }

        public string KindModifiers { get; }

        public TextSpan[] Spans { get; }

        public NavigationBarItem[] ChildItems { get; }

        public int Indent { get; }

        public bool Bolded { get; }

        public bool Grayed { get; }

        public bool ContainsPosition(int position)
        {
            foreach (var span in Spans)
            {
                // Spans are half-open: with Start 10 and End 15, positions 10 to 14 match and 15
                // does not. Empty Spans gives false.
                if (span.Start <= position && span.End > position)
                    return true;
            }

            return false;
        }
    }
}

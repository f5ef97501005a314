/*
 * Immutable pairing of a display name with the text span that an outline region covers.
 */
namespace Veldevik.Common.TypeScript.Types {
    public class OutliningSpan {
        public OutliningSpan(string displayName, TextSpan span) {
            DisplayName = displayName;
            Span = span;
        }

        public string DisplayName { get; }

        public TextSpan Span { get; }
    }
}

/*
 * Immutable edit record that pairs the span of text to replace with its replacement text.
 */
namespace Veldevik.Common.TypeScript.Types {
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
}

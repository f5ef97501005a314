/*
 * Immutable record of text to insert together with an integer caret offset, both fixed at
 * construction.
 */
namespace Veldevik.Common.TypeScript.Types {
    public class TextInsertion
    {
        public TextInsertion(string newText, int caretOffset)
        {
            NewText = newText;
            CaretOffset = caretOffset;
        }

        public string NewText { get; }

        public int CaretOffset { get; }
    }
}

/*
 * Immutable pair of the text to insert and an integer caret offset, stored as given.
 */
using Veldevik.Common.TypeScript.Helpers;

namespace Veldevik.Common.TypeScript.Types;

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

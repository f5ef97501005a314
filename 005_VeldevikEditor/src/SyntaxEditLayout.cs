/*
 * Hosts one SyntaxEditView stretched over the whole layout and exposes both the view and its inner
 * editor.
 */
namespace Veldevik.Editor;

public class SyntaxEditLayout : AbsoluteLayout
{
    readonly SyntaxEditView editor = new();

    public SyntaxEditLayout()
    {
        AbsoluteLayout.SetLayoutFlags(editor, AbsoluteLayoutFlags.All);
        // Proportional bounds 0,0,1,1 fill the layout.
        AbsoluteLayout.SetLayoutBounds(editor, new Rect(0, 0, 1, 1));
        Children.Add(editor);
    }

    public SyntaxEditView EditorView => editor;

    public SyntaxEdit Editor => editor.Editor;
}

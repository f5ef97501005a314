/*
 * Shows log output in a read-only, word-wrapped SyntaxEditView that fills the view. AddItem
 * appends each line and scrolls to the end and to the left edge, and Clear empties the text.
 * RaiseSystemColorsChanged recolours the editor, gutter and read-only paint from the light or dark
 * defaults, and the constructor calls it once so the first colours match the theme.
 */
using Veldevik.Drawing;
using Veldevik.Maui;
using MitaVo;

namespace Veldevik.Editor;

public class SyntaxEditLogView : BaseLogView, IRaiseSystemColorsChanged
{
    readonly SyntaxEditView editor = new();

    public SyntaxEditLogView()
    {
        editor.VisualThemeType = VisualThemeType.Standard;
        editor.ReadOnly = true;
        editor.Selection.BackColor = (Drawing.Color)LightDarkColors.Blue;
        editor.Selection.ForeColor = Drawing.Color.White;
        editor.Selection.InActiveBackColor = Drawing.Color.FromRgb(52, 52, 52);
        editor.Selection.InActiveForeColor = Drawing.Color.White;
        editor.Gutter.Visible = true;
        editor.Outlining.AllowOutlining = false;
        editor.WordWrap = true;
        editor.BorderStyle = Common.EditBorderStyle.None;
        editor.Interior.HasBorder = false;
        Content = editor;
        RaiseSystemColorsChanged();
    }

    public bool HasText => editor.Lines.Count > 0;

    public string SelectedText => editor.Selection.SelectedText;

    public override void RaiseSystemColorsChanged()
    {
        base.RaiseSystemColorsChanged();
        var isDark = IsDark;

        var foreColor = DefaultColors.ControlForeColor;
        var backColor = DefaultColors.ControlBackColor;

        editor.Editor.ForeColor = foreColor.LightOrDark(isDark);
        editor.Editor.BackColor = backColor.LightOrDark(isDark);

        // Gutter and user margin reuse the editor back colour set just above, so these lines must
        // follow that assignment.
        editor.Editor.Gutter.BrushColor = editor.Editor.BackColor;
        editor.Editor.Gutter.PenColor = DefaultColors.GetBorderColor(isDark);
        editor.Editor.Gutter.UserMarginBackColor = editor.Editor.BackColor;
        editor.Editor.Gutter.UserMarginForeColor = DefaultColors.GetBorderColor(isDark);

        // The editor is read-only, so its read-only paint colours are copied from the editor
        // colours set above.
        editor.Editor.SyntaxPaint.ReadonlyBackColor = editor.Editor.BackColor;
        editor.Editor.SyntaxPaint.ReadonlyForeColor = editor.Editor.ForeColor;

        // Redraws so the new colours show at once.
        editor.Editor.Invalidate();
    }

    public override void Clear()
    {
        editor.Text = string.Empty;
    }

    protected override void OnParentChanged()
    {
        base.OnParentChanged();
    }

    protected override void AddItem(string s)
    {
        editor.Lines.Add(s);
        // Moving to the file end keeps the newest line in view.
        editor.Editor.MoveFileEnd();
        editor.Editor.Scrolling.DoHorizontalScroll(MitaVo.ScrollEventType.First, 0);
    }
}

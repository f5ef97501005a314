/*
 * Helpers hosts call on an editor.
 */
using System;
using System.Drawing;

namespace Veldevik.Editor
{
    public static class SyntaxEditUtils
    {
        /// <summary>Moves the caret to <paramref name="column"/> of <paramref name="line"/> (both from 0) and scrolls the line to the middle.</summary>
        public static void MoveToLineAndCenterIt(SyntaxEdit editor, int line, int column)
        {
            editor.Position = new Point(column, line);
            editor.Selection.Clear();
            editor.MakeVisible(editor.Position, true);
        }
    }
}

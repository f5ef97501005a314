using System.Drawing;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Edits the designer applies to the text of a form's files.
    /// </summary>
    public static class FormDesignerTextSourceOperations
    {
        /// <summary>
        /// Inserts <see cref="Text"/> at <see cref="InsertionPoint"/> (X = column, Y = line, both zero-based).
        /// </summary>
        public class TextInsertionOperation
        {
            public Point InsertionPoint { get; set; }

            public string Text { get; set; }
        }

        /// <summary>
        /// Replaces the text in <see cref="OldTextRegion"/> (Left/Top = start column/line, Right/Bottom =
        /// end column/line, zero-based) with <see cref="NewText"/>.
        /// </summary>
        public class TextReplacementOperation
        {
            public Rectangle OldTextRegion { get; set; }

            public string NewText { get; set; }
        }
    }
}

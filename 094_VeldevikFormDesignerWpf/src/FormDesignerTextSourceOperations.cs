using System.Drawing;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// Edits the designer applies to the text of the code-behind.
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
    }
}

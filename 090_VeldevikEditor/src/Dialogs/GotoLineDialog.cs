/*
 * The dialog asking for a line number to go to (shown 1-based, given back 0-based).
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Editor.Dialogs
{
    /// <summary>
    /// Asks for a line to go to.
    /// </summary>
    public class GotoLineDialog : Form
    {
        private readonly Label label = new Label { AutoSize = true, Location = new Point(10, 12) };
        private readonly NumericUpDown number = new NumericUpDown { Location = new Point(10, 34), Width = 220, Minimum = 1 };
        private readonly Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(74, 68) };
        private readonly Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(155, 68) };

        public GotoLineDialog()
        {
            Text = "Go To Line";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(240, 102);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { label, number, ok, cancel });
        }

        /// <summary>
        /// Asks for a line of <paramref name="lineCount"/>; <paramref name="lineIndex"/> (from 0)
        /// is shown first and holds the line chosen when OK is given back.
        /// </summary>
        public DialogResult Execute(IWin32Window owner, int lineCount, ref int lineIndex)
        {
            lineCount = Math.Max(1, lineCount);
            label.Text = string.Format("Line number (1 - {0}):", lineCount);
            number.Maximum = lineCount;
            number.Value = Math.Max(1, Math.Min(lineIndex + 1, lineCount));
            number.Select(0, number.Text.Length);
            var result = ShowDialog(owner);
            if (result == DialogResult.OK)
                lineIndex = (int)number.Value - 1;
            return result;
        }
    }
}

namespace Veldevik.Scripter.Debugger.UI
{
    using System.Drawing;
    using System.Windows.Forms;

    using Veldevik.Common;

    /// <summary>
    /// Asks for a watch expression (Add Watch, Edit Watch).
    /// </summary>
    public class WatchDialog : Form
    {
        private Label expressionLabel;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// The expression; the caller fills it before showing the dialog and reads it after OK.
        /// </summary>
        public TextBox expressionTextBox;

        public WatchDialog()
        {
            expressionLabel = new Label { Text = StringConsts.ExpressionCaptionWatchDlg, AutoSize = true, Location = new Point(10, 10) };
            expressionTextBox = new TextBox { Name = "expressionTextBox", Location = new Point(10, 30), Width = 340 };
            okButton = new Button { Text = StringConsts.OKCaptionWatchDlg, DialogResult = DialogResult.OK, Location = new Point(194, 60) };
            cancelButton = new Button { Text = StringConsts.CancelCaptionWatchDlg, DialogResult = DialogResult.Cancel, Location = new Point(275, 60) };

            Text = StringConsts.WatchDlgCaption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(360, 90);
            Controls.AddRange(new Control[] { expressionLabel, expressionTextBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }
    }
}

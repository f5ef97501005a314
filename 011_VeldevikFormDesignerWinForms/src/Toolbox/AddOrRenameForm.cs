using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    /// <summary>
    /// Asks for a name (a new toolbox category, or a category or item renamed): a prompt, a text box, OK and Cancel.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class AddOrRenameForm : Form
    {
        private readonly TextBox valueTextBox;

        public AddOrRenameForm(string title, string prompt, string value)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 100);

            var promptLabel = new Label { Text = prompt, AutoSize = true, Location = new Point(12, 12) };
            valueTextBox = new TextBox { Text = value, Location = new Point(12, 34), Width = 296 };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 66) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 66) };

            Controls.AddRange(new Control[] { promptLabel, valueTextBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public string GetValue()
        {
            return valueTextBox.Text;
        }
    }
}

/*
 * Carries one message box request: the text, owner window, caption, buttons and icon come from the
 * constructor. DialogResult starts as No and Handled starts as false, and both are left settable
 * for whatever code processes the request.
 */
using MitaVo;

namespace Veldevik.Common
{
    public class MessageBoxEventArgs
    {
        public MessageBoxEventArgs(
            string message,
            Window owner,
            string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon)
        {
            Owner = owner;

            Message = message;
            Caption = caption;
            Buttons = buttons;
            Icon = icon;
        }

        public string Message { get; set; } = string.Empty;

        public Window Owner { get; set; }

        public string Caption { get; set; }

        public MessageBoxButtons Buttons { get; set; }

        public MessageBoxIcon Icon { get; set; }

        public DialogResult DialogResult { get; set; } = DialogResult.No;

        public bool Handled { get; set; }
    }
}

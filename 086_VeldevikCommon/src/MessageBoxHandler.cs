#if NETFRAMEWORK
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Shows message boxes for the WinForms parts.
    /// </summary>
    public static class MessageBoxHandler
    {
        /// <summary>
        /// Shows a message box; <see cref="Init"/> sets the WinForms one unless a host set its own.
        /// </summary>
        public static System.Func<string, string, MessageBoxButtons, MessageBoxIcon, DialogResult> Handler { get; set; }

        /// <summary>
        /// Makes message boxes go through <see cref="Handler"/>, the WinForms message box unless set before.
        /// </summary>
        public static void Init()
        {
            if (Handler == null)
                Handler = MessageBox.Show;
        }

        public static DialogResult Show(string text)
        {
            return Handler != null ? Handler(text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None) : MessageBox.Show(text);
        }

        public static DialogResult Show(string text, string caption)
        {
            return Handler != null ? Handler(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None) : MessageBox.Show(text, caption);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Handler != null ? Handler(text, caption, buttons, icon) : MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
#endif

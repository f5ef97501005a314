#if NETFRAMEWORK
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Shows message boxes for the WinForms parts.
    /// </summary>
    public static class MessageBoxHandler
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
#endif

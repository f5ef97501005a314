using System.Windows;

namespace Veldevik.Common.Wpf
{
    /// <summary>
    /// Shows WPF message boxes (the WPF counterpart of 086's MessageBoxHandler).
    /// </summary>
    public static class MessageBoxWpfHandler
    {
        public static MessageBoxResult Show(string text, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            return MessageBox.Show(text, caption, button, icon);
        }

        public static MessageBoxResult Show(Window owner, string text, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            if (owner == null)
                return Show(text, caption, button, icon);
            return MessageBox.Show(owner, text, caption, button, icon);
        }
    }
}

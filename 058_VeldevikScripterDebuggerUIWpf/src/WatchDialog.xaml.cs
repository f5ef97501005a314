/*
 * Dialog that asks for a watch expression. OK sets DialogResult to true, which closes a window
 * opened with ShowDialog and makes that call return true. Cancel closes without setting a result.
 * The OK button is enabled only when the text box holds non-whitespace text; this is checked once
 * at load and again on every edit.
 */
using System.Windows;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// WatchDialog.xaml class.
    /// </summary>
    public partial class WatchDialog : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WatchDialog"/> class.
        /// WatchDialog class constructor.
        /// </summary>
        public WatchDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Localizes the control in runtime.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Runs after the window handle exists, which the icon removal needs.
            WindowHelper.RemoveIcon(this);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ExpressionTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButton();
        }

        
        /// <summary>
        /// For example, a box that holds only spaces keeps OK disabled.
        /// </summary>
        private void UpdateButton()
        {
            okButton.IsEnabled = !string.IsNullOrWhiteSpace(expressionTextBox.Text);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFromResource();
            UpdateButton();
            // Focus goes to the expression box so the user can type at once.
            expressionTextBox.Focus();
        }

        private void LoadFromResource()
        {
            Title = StringConsts.WatchDlgCaption;
            expressionLabel.Content = StringConsts.ExpressionCaptionWatchDlg;
            okButton.Content = StringConsts.OKCaptionWatchDlg;
            cancelButton.Content = StringConsts.CancelCaptionWatchDlg;
        }
    }
}

/*
 * Shows an expression read-only beside an editable value and hands back the edited value. The
 * caller sets LeftSideExpression and RightSideExpression before showing the window; Loaded copies
 * them into the boxes, and OK writes the value back and closes with a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Interaction logic for SetValueDialog.xaml
    /// </summary>
    public partial class SetValueDialog : Window
    {
        public SetValueDialog()
        {
            this.InitializeComponent();
        }

        public string LeftSideExpression { get; set; }

        public string RightSideExpression { get; set; }

        /// <summary>
        /// Focus goes to the value with all its text selected, so typing replaces it at once.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.leftSideExpressionTextBox.Text = this.LeftSideExpression;
            this.rightSideExpressionTextBox.Text = this.RightSideExpression;
            this.rightSideExpressionTextBox.Focus();
            this.rightSideExpressionTextBox.SelectAll();

            this.UpdateControlsState();
        }

        /// <summary>
        /// OK stays disabled while the value is empty or only whitespace, for example three spaces.
        /// </summary>
        private void UpdateControlsState()
        {
            this.okButton.IsEnabled = !string.IsNullOrWhiteSpace(this.rightSideExpressionTextBox.Text);
        }

        private void RightSideExpressionTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdateControlsState();
        }

        /// <summary>
        /// Cancel leaves RightSideExpression as the caller set it; only OK overwrites it, and
        /// setting DialogResult closes the modal window.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.RightSideExpression = this.rightSideExpressionTextBox.Text;
            this.DialogResult = true;
        }
    }
}

/*
 * Shows a window that reports a script exception message and lets the user toggle the debugger's
 * break-on-exception options. The two-argument constructor stores the debugger and then fills the
 * label and check boxes from its Options. Each check box handler writes the box's current state
 * back into those Options. Clicking the evaluate label only raises OnEvaluate, so the subscriber
 * does the actual evaluation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public partial class DebuggerException : Window, IDisposable
    {
        private IScriptDebuggerBase debugger;
        private string exceptionEvaluationExpression;

        public DebuggerException()
        {
            InitializeComponent();
        }

        public DebuggerException(IScriptDebuggerBase debugger, string exceptionMessage)
                : this()
        {
            this.debugger = debugger;
            // LoadData must run after the debugger field is assigned because it reads the check
            // box states from debugger.Options; with a null debugger only the message text is
            // filled.
            LoadData(exceptionMessage);
        }

        public event EventHandler OnEvaluate;

        public string ExceptionEvaluationExpression
        {
            get
            {
                return exceptionEvaluationExpression;
            }

            set
            {
                exceptionEvaluationExpression = value;
                // A null or empty expression hides the label rather than collapsing it, so the
                // label keeps its layout space.
                ExceptionMessageLabel.Visibility = (!string.IsNullOrEmpty(value)) ?
                    Visibility.Visible : Visibility.Hidden;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LoadData(string exceptionMessage)
        {
            ExceptionMessageLabel.Text = exceptionMessage;

            if (debugger != null)
            {
                BreakOnExceptionsCheckBox.IsChecked = debugger.Options.BreakOnExceptions;
                BreakOnUnhandledExceptionsCheckBox.IsChecked = debugger.Options.BreakOnUnhandledExceptions;
            }
        }

        private void EvaluateExceptionLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // With no subscriber, a click on the label does nothing.
            if (OnEvaluate != null)
            {
                OnEvaluate(this, new EventArgs());
            }
        }

        private void BreakOnExceptionsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            debugger.Options.BreakOnExceptions = BreakOnExceptionsCheckBox.IsChecked.Value;
        }

        private void BreakOnUnhandledExceptionsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            debugger.Options.BreakOnUnhandledExceptions = BreakOnUnhandledExceptionsCheckBox.IsChecked.Value;
        }
    }
}

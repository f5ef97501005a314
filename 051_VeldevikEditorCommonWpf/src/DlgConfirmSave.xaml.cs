/*
 * Shows a list of unsaved file names and records which of three buttons closed it through
 * DialogResult and Confirm together: Yes gives true/true, No gives false/true, and Cancel gives
 * false/false.
 */
using System.Collections.Generic;
using System.Windows;


namespace Veldevik.Editor.Common.Wpf
{
    /// <summary>
    /// Defines a dialog to confirm save unsaved files.
    /// </summary>
    public partial class DlgConfirmSave : Window
    {
        public DlgConfirmSave()
        {
            InitializeComponent();
        }

        public DlgConfirmSave(string title, IList<string> unsavedFiles)
            :
            this()
        {
            Title = title;

            // The list box is cleared before it is filled, so it shows exactly the given names in
            // their given order.
            this.lbUnsavedFiles.Items.Clear();
            foreach (string item in unsavedFiles)
            {
                this.lbUnsavedFiles.Items.Add(item);
            }
        }

        public bool Confirm
        {
            get;
            private set;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Confirm = true;
            this.Close();
        }

        /// <summary>
        /// Confirm stays true here while DialogResult is false, which is what separates No from
        /// Cancel.
        /// </summary>
        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Confirm = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Confirm = false;
            this.Close();
        }
    }
}

/*
 * Edits the launch settings for a debug run in a dialog: command-line arguments, whether to start
 * the project or an external program, and that program's path. Callers set the properties before
 * showing the window, and Window_Loaded copies them into the controls. Only OK copies the edited
 * values back and sets DialogResult, so Cancel leaves the properties as they were. IsDotnetCore
 * only changes the file filter of the browse dialog.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    public partial class RunParameters : Window, IDisposable
    {
        private string[] commandLineArgs;

        private string startProgram = string.Empty;

        private bool startExternalProgram;
        private bool isDotnetCore;
        /// <summary>
        /// Kept as a field so the filter chosen by OnIsDotnetCoreChanged applies whenever the
        /// browse button is used.
        /// </summary>
        private OpenFileDialog openFileDialog = new OpenFileDialog { Multiselect = false };

        public RunParameters()
        {
            InitializeComponent();
        }

        public string[] CommandLineArgs
        {
            get
            {
                return commandLineArgs;
            }

            set
            {
                commandLineArgs = value;
            }
        }

        public string StartProgram
        {
            get
            {
                return startProgram;
            }

            set
            {
                startProgram = value;
            }
        }

        public bool StartExternalProgram
        {
            get
            {
                return startExternalProgram;
            }

            set
            {
                // Only a real change triggers the control update; Window_Loaded sets the enabled
                // state again anyway.
                if (startExternalProgram != value)
                {
                    startExternalProgram = value;
                    OnStartExternalProgramChanged();
                }
            }
        }

        public bool IsDotnetCore
        {
            get
            {
                return isDotnetCore;
            }

            set
            {
                if (isDotnetCore != value)
                {
                    isDotnetCore = value;
                    OnIsDotnetCoreChanged();
                }
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
        }
        #endregion

        protected void OnStartExternalProgramChanged()
        {
            // Only the text box is toggled here; the browse button is handled by Window_Loaded and
            // the radio button handlers.
            tbStartProgram.IsEnabled = startExternalProgram;
        }

        protected void OnIsDotnetCoreChanged()
        {
            // With IsDotnetCore set, the filter accepts .dll files as well as .exe files.
            if (isDotnetCore)
                openFileDialog.Filter = "Executable files (*.exe;*.dll)|*.exe;*.dll";
            else
                openFileDialog.Filter = "Executable files (*.exe)|*.exe";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Arguments are shown joined by single spaces; a null array shows an empty box.
            tbCommandLineArgs.Text = commandLineArgs == null ? string.Empty : string.Join(" ", commandLineArgs);

            tbStartProgram.Text = startProgram;

            rbStartExternalProgram.IsChecked = startExternalProgram;
            rbStartProject.IsChecked = !startExternalProgram;

            tbStartProgram.IsEnabled = startExternalProgram;
            btStartProgram.IsEnabled = startExternalProgram;

            // Called explicitly because the setter updates the filter only on a change, so with
            // the default false the filter would otherwise never be set.
            OnIsDotnetCoreChanged();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Splits on each single space, so "a b" gives ["a","b"] and "a  b" gives ["a","","b"];
            // an empty box stores null, which Window_Loaded shows as empty again.
            commandLineArgs = tbCommandLineArgs.Text != string.Empty ?
                tbCommandLineArgs.Text.Split(new[] { ' ' }) : null;

            startProgram = tbStartProgram.Text;

            // Written to the field directly, so OnStartExternalProgramChanged does not run here.
            startExternalProgram = rbStartExternalProgram.IsChecked.Value;

            // Setting DialogResult to true closes a window that was opened with ShowDialog and
            // reports acceptance to the caller.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StartProgramButton_Click(object sender, EventArgs e)
        {
            // The path is replaced only when the user confirms a file.
            if (openFileDialog.ShowDialog().Value)
            {
                tbStartProgram.Text = openFileDialog.FileName;
            }
        }

        private void StartProjectButton_Checked(object sender, RoutedEventArgs e)
        {
            // Both radio handlers read the external-program button, so a Checked event on either
            // one brings the path controls into line.
            tbStartProgram.IsEnabled = rbStartExternalProgram.IsChecked.Value;
            btStartProgram.IsEnabled = rbStartExternalProgram.IsChecked.Value;
        }

        private void StartExternalProgramButton_Checked(object sender, RoutedEventArgs e)
        {
            tbStartProgram.IsEnabled = rbStartExternalProgram.IsChecked.Value;
            btStartProgram.IsEnabled = rbStartExternalProgram.IsChecked.Value;
        }
    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// <para lang="en">
    /// Displays a form to specify the run parameters.
    /// </para>
    /// <para lang="ru">
    /// Выводит на экран форму для задания параметров выполнения.
    /// </para>
    /// </summary>
    public partial class RunParameters : Form
    {
        private string[] commandLineArgs;
        private bool startExternalProgram;
        private bool isDotnetCore;
        private string startProgram = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="RunParameters"/>
        /// class.
        /// </summary>
        public RunParameters()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the font reaches the controls it created.
            DisplayScalingHelper.SetFont(
                this,
                new Font("Segoe UI", 9F));
        }

        /// <summary>
        /// Gets or sets the command line arguments.
        /// </summary>
        [DesignerSerializationVisibility(
            DesignerSerializationVisibility.Hidden)]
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

        /// <summary>
        /// Gets or sets the startup program.
        /// </summary>
        [DesignerSerializationVisibility(
            DesignerSerializationVisibility.Hidden)]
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

        /// <summary>
        /// Gets or sets a value that indicates whether to start as
        /// an external program.
        /// </summary>
        [DesignerSerializationVisibility(
            DesignerSerializationVisibility.Hidden)]
        public bool StartExternalProgram
        {
            get
            {
                return startExternalProgram;
            }

            set
            {
                if (startExternalProgram != value)
                {
                    startExternalProgram = value;
                    OnStartExternalProgramChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the currently
        /// used .NET is of type .NET Core.
        /// </summary>
        [DesignerSerializationVisibility(
            DesignerSerializationVisibility.Hidden)]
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

        /// <inheritdoc/>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Null arguments show as an empty box; joining with single spaces reverses the split
            // done on OK.
            tbCommandLineArgs.Text = commandLineArgs == null ? string.Empty :
                string.Join(" ", commandLineArgs);
            tbStartProgram.Text = startProgram;
            rbStartExternalProgram.Checked = startExternalProgram;
            rbStartProject.Checked = !startExternalProgram;
            // Set explicitly because the designer creates both controls disabled.
            tbStartProgram.Enabled = startExternalProgram;
            btStartProgram.Enabled = startExternalProgram;
        }

        /// <summary>
        /// Occurs when <see cref="StartExternalProgram"/> is changed.
        /// </summary>
        protected void OnStartExternalProgramChanged()
        {
            tbStartProgram.Enabled = startExternalProgram;
        }

        /// <summary>
        /// Occurs when <see cref="IsDotnetCore"/> is changed.
        /// </summary>
        protected void OnIsDotnetCoreChanged()
        {
            // The filter changes only when IsDotnetCore changes, so while it stays false the
            // filter set in the designer is kept.
            if (isDotnetCore)
            {
                openFileDialog.Filter = "Executable files (*.exe;*.dll)|*.exe;*.dll";
            }
            else
            {
                openFileDialog.Filter = "Executable files (*.exe)|*.exe";
            }
        }

        private void OKButton_Click(
            object sender,
            EventArgs e)
        {
            // Empty text gives null, not an empty array, which matches the null check in OnLoad.
            // The text is split on single spaces only, so "a  b" yields three entries with an
            // empty middle one, and a quoted argument containing spaces is split as well.
            commandLineArgs =
                (tbCommandLineArgs.Text != string.Empty) ?
                tbCommandLineArgs.Text.Split(new char[] { ' ' }) : null;
            startProgram = tbStartProgram.Text;
            // The fields are written directly, so the property setters and
            // OnStartExternalProgramChanged do not run here.
            startExternalProgram = rbStartExternalProgram.Checked;
        }

        private void StartProgramButton_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // A cancelled dialog leaves the current path unchanged.
                tbStartProgram.Text = openFileDialog.FileName;
            }
        }

        private void StartProjectRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons share this handler, so the state is read from
            // rbStartExternalProgram rather than from the sender.
            tbStartProgram.Enabled = rbStartExternalProgram.Checked;
            btStartProgram.Enabled = rbStartExternalProgram.Checked;
        }
    }
}

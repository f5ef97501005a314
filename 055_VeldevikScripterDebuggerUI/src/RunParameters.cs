/*
 * Dialog for editing the start action and command-line arguments of a debug run. Callers set the
 * properties before showing it, and OnLoad copies them into the controls. Only the OK button
 * copies the controls back, so Cancel leaves the properties as they were. The path box and browse
 * button are enabled only while the external-program choice is selected.
 */
using Veldevik.Common;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Scripter.Debugger.UI
{
    public class RunParameters : Form
    {
        /// <summary>
        /// Null means no arguments. The dialog shows them joined with single spaces.
        /// </summary>
        private string[] commandLineArgs;
        private string startProgram = string.Empty;
        private bool startExternalProgram;

        private IContainer components;
        private Label laCommandLineArgs;
        private TextBox tbCommandLineArgs;
        private Button btOK;
        private Button btCancel;
        private RadioButton rbStartProject;
        private RadioButton rbStartExternalProgram;
        private GroupBox gbStartAction;
        private Button btStartProgram;
        private TextBox tbStartProgram;
        private GroupBox gbStartOptions;
        private OpenFileDialog openFileDialog;

        public RunParameters()
        {
            InitializeComponent();
            DisplayScalingHelper.SetFont(this, new Font("Segoe UI", 9));
        }

        public string[] CommandLineArgs
        {
            get => this.commandLineArgs;
            set => this.commandLineArgs = value;
        }

        public string StartProgram
        {
            get => this.startProgram;
            set => this.startProgram = value;
        }

        public bool StartExternalProgram
        {
            get => this.startExternalProgram;
            set
            {
                // Only a real change updates the path box's enabled state.
                if (this.startExternalProgram != value)
                {
                    this.startExternalProgram = value;
                    OnStartExternalProgramChanged();
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.tbCommandLineArgs.Text = this.commandLineArgs == null ? string.Empty : string.Join(" ", this.commandLineArgs);
            this.tbStartProgram.Text = this.startProgram;
            this.rbStartExternalProgram.Checked = this.startExternalProgram;
            this.rbStartProject.Checked = !this.startExternalProgram;
            this.tbStartProgram.Enabled = this.startExternalProgram;
            this.btStartProgram.Enabled = this.startExternalProgram;
        }

        protected void OnStartExternalProgramChanged()
        {
            this.tbStartProgram.Enabled = this.startExternalProgram;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();

            base.Dispose(disposing);
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // Arguments are split on every single space with no quoting, so "x y" becomes x and y,
            // while "a  b" becomes a, an empty string and b. Line breaks in the multiline box stay
            // inside an argument, and an empty box stores null.
            this.commandLineArgs = this.tbCommandLineArgs.Text != string.Empty ? this.tbCommandLineArgs.Text.Split(' ') : null;
            this.startProgram = this.tbStartProgram.Text;
            this.startExternalProgram = this.rbStartExternalProgram.Checked;
        }

        private void StartProgramButton_Click(object sender, EventArgs e)
        {
            // The path changes only when a file is picked.
            if (this.openFileDialog.ShowDialog() == DialogResult.OK)
                this.tbStartProgram.Text = this.openFileDialog.FileName;
        }

        /// <summary>
        /// Both radio buttons share this handler, so either toggle brings the path box and browse
        /// button in line with the external-program choice.
        /// </summary>
        private void StartProjectRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            this.tbStartProgram.Enabled = rbStartExternalProgram.Checked;
            this.btStartProgram.Enabled = rbStartExternalProgram.Checked;
        }

        private void InitializeComponent()
        {
            this.laCommandLineArgs = new System.Windows.Forms.Label();
            this.tbCommandLineArgs = new System.Windows.Forms.TextBox();
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.rbStartProject = new System.Windows.Forms.RadioButton();
            this.rbStartExternalProgram = new System.Windows.Forms.RadioButton();
            this.gbStartAction = new System.Windows.Forms.GroupBox();
            this.btStartProgram = new System.Windows.Forms.Button();
            this.tbStartProgram = new System.Windows.Forms.TextBox();
            this.gbStartOptions = new System.Windows.Forms.GroupBox();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.gbStartAction.SuspendLayout();
            this.gbStartOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // laCommandLineArgs
            // 
            this.laCommandLineArgs.AutoSize = true;
            this.laCommandLineArgs.Location = new System.Drawing.Point(9, 30);
            this.laCommandLineArgs.Name = "laCommandLineArgs";
            this.laCommandLineArgs.Size = new System.Drawing.Size(133, 13);
            this.laCommandLineArgs.TabIndex = 6;
            this.laCommandLineArgs.Text = "Command line argsuments:";
            // 
            // tbCommandLineArgs
            // 
            this.tbCommandLineArgs.Location = new System.Drawing.Point(161, 27);
            this.tbCommandLineArgs.Multiline = true;
            this.tbCommandLineArgs.Name = "tbCommandLineArgs";
            this.tbCommandLineArgs.Size = new System.Drawing.Size(386, 67);
            this.tbCommandLineArgs.TabIndex = 7;
            // 
            // btOK
            // 
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(442, 214);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 8;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(523, 214);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 9;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // rbStartProject
            // 
            this.rbStartProject.AutoSize = true;
            this.rbStartProject.Checked = true;
            this.rbStartProject.Location = new System.Drawing.Point(18, 21);
            this.rbStartProject.Name = "rbStartProject";
            this.rbStartProject.Size = new System.Drawing.Size(82, 17);
            this.rbStartProject.TabIndex = 1;
            this.rbStartProject.TabStop = true;
            this.rbStartProject.Text = "Start project";
            this.rbStartProject.UseVisualStyleBackColor = true;
            this.rbStartProject.CheckedChanged += new System.EventHandler(this.StartProjectRadioButton_CheckedChanged);
            // 
            // rbStartExternalProgram
            // 
            this.rbStartExternalProgram.AutoSize = true;
            this.rbStartExternalProgram.Location = new System.Drawing.Point(18, 44);
            this.rbStartExternalProgram.Name = "rbStartExternalProgram";
            this.rbStartExternalProgram.Size = new System.Drawing.Size(131, 17);
            this.rbStartExternalProgram.TabIndex = 2;
            this.rbStartExternalProgram.Text = "Start external program:";
            this.rbStartExternalProgram.UseVisualStyleBackColor = true;
            this.rbStartExternalProgram.CheckedChanged += new System.EventHandler(this.StartProjectRadioButton_CheckedChanged);
            // 
            // gbStartAction
            // 
            this.gbStartAction.Controls.Add(this.btStartProgram);
            this.gbStartAction.Controls.Add(this.tbStartProgram);
            this.gbStartAction.Controls.Add(this.rbStartProject);
            this.gbStartAction.Controls.Add(this.rbStartExternalProgram);
            this.gbStartAction.Location = new System.Drawing.Point(3, 2);
            this.gbStartAction.Name = "gbStartAction";
            this.gbStartAction.Size = new System.Drawing.Size(595, 100);
            this.gbStartAction.TabIndex = 0;
            this.gbStartAction.TabStop = false;
            this.gbStartAction.Text = "Start Action";
            // 
            // btStartProgram
            // 
            this.btStartProgram.Enabled = false;
            this.btStartProgram.Location = new System.Drawing.Point(553, 41);
            this.btStartProgram.Name = "btStartProgram";
            this.btStartProgram.Size = new System.Drawing.Size(27, 23);
            this.btStartProgram.TabIndex = 4;
            this.btStartProgram.Text = "...";
            this.btStartProgram.UseVisualStyleBackColor = true;
            this.btStartProgram.Click += new System.EventHandler(this.StartProgramButton_Click);
            // 
            // tbStartProgram
            // 
            this.tbStartProgram.Enabled = false;
            this.tbStartProgram.Location = new System.Drawing.Point(161, 44);
            this.tbStartProgram.Name = "tbStartProgram";
            this.tbStartProgram.Size = new System.Drawing.Size(386, 20);
            this.tbStartProgram.TabIndex = 3;
            // 
            // gbStartOptions
            // 
            this.gbStartOptions.Controls.Add(this.laCommandLineArgs);
            this.gbStartOptions.Controls.Add(this.tbCommandLineArgs);
            this.gbStartOptions.Location = new System.Drawing.Point(3, 108);
            this.gbStartOptions.Name = "gbStartOptions";
            this.gbStartOptions.Size = new System.Drawing.Size(595, 100);
            this.gbStartOptions.TabIndex = 5;
            this.gbStartOptions.TabStop = false;
            this.gbStartOptions.Text = "Start Options";
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Exe files (*.exe) |*.exe";
            // 
            // RunParameters
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(607, 249);
            this.Controls.Add(this.gbStartOptions);
            this.Controls.Add(this.gbStartAction);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "RunParameters";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Run Parameters";
            this.gbStartAction.ResumeLayout(false);
            this.gbStartAction.PerformLayout();
            this.gbStartOptions.ResumeLayout(false);
            this.gbStartOptions.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

using System;
using System.Windows.Forms;

namespace Veldevik.Scripter.Debugger.UI
{
	public partial class RunParameters
	{
		private global::System.ComponentModel.IContainer components;
		private global::System.Windows.Forms.Label laCommandLineArgs;
		private global::System.Windows.Forms.TextBox tbCommandLineArgs;
		private global::System.Windows.Forms.Button btOK;
		private global::System.Windows.Forms.Button btCancel;
		private global::System.Windows.Forms.RadioButton rbStartProject;
		private global::System.Windows.Forms.RadioButton rbStartExternalProgram;
		private global::System.Windows.Forms.GroupBox gbStartAction;
		private global::System.Windows.Forms.Button btStartProgram;
		private global::System.Windows.Forms.TextBox tbStartProgram;
		private global::System.Windows.Forms.GroupBox gbStartOptions;
		private global::System.Windows.Forms.OpenFileDialog openFileDialog;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.laCommandLineArgs = new global::System.Windows.Forms.Label();
			this.tbCommandLineArgs = new global::System.Windows.Forms.TextBox();
			this.btOK = new global::System.Windows.Forms.Button();
			this.btCancel = new global::System.Windows.Forms.Button();
			this.rbStartProject = new global::System.Windows.Forms.RadioButton();
			this.rbStartExternalProgram = new global::System.Windows.Forms.RadioButton();
			this.gbStartAction = new global::System.Windows.Forms.GroupBox();
			this.btStartProgram = new global::System.Windows.Forms.Button();
			this.tbStartProgram = new global::System.Windows.Forms.TextBox();
			this.gbStartOptions = new global::System.Windows.Forms.GroupBox();
			this.openFileDialog = new global::System.Windows.Forms.OpenFileDialog();
			this.gbStartAction.SuspendLayout();
			this.gbStartOptions.SuspendLayout();
			this.SuspendLayout();

			//
			//  laCommandLineArgs
			//
			this.laCommandLineArgs.AutoSize = true;
			this.laCommandLineArgs.Location = new global::System.Drawing.Point(9, 30);
			this.laCommandLineArgs.Name = "laCommandLineArgs";
			this.laCommandLineArgs.Size = new global::System.Drawing.Size(133, 13);
			this.laCommandLineArgs.TabIndex = 6;
			this.laCommandLineArgs.Text = "Command line argsuments:";

			//
			//  tbCommandLineArgs
			//
			this.tbCommandLineArgs.Location = new global::System.Drawing.Point(161, 27);
			this.tbCommandLineArgs.Multiline = true;
			this.tbCommandLineArgs.Name = "tbCommandLineArgs";
			this.tbCommandLineArgs.Size = new global::System.Drawing.Size(386, 67);
			this.tbCommandLineArgs.TabIndex = 7;

			//
			//  btOK
			//
			this.btOK.DialogResult = global::System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new global::System.Drawing.Point(442, 214);
			this.btOK.Name = "btOK";
			this.btOK.Size = new global::System.Drawing.Size(75, 23);
			this.btOK.TabIndex = 8;
			this.btOK.Text = "OK";
			this.btOK.UseVisualStyleBackColor = true;
			this.btOK.Click += new global::System.EventHandler(this.OKButton_Click);

			//
			//  btCancel
			//
			this.btCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new global::System.Drawing.Point(523, 214);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new global::System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 9;
			this.btCancel.Text = "Cancel";
			this.btCancel.UseVisualStyleBackColor = true;

			//
			//  rbStartProject
			//
			this.rbStartProject.AutoSize = true;
			this.rbStartProject.Checked = true;
			this.rbStartProject.Location = new global::System.Drawing.Point(18, 21);
			this.rbStartProject.Name = "rbStartProject";
			this.rbStartProject.Size = new global::System.Drawing.Size(82, 17);
			this.rbStartProject.TabIndex = 1;
			this.rbStartProject.TabStop = true;
			this.rbStartProject.Text = "Start project";
			this.rbStartProject.UseVisualStyleBackColor = true;
			this.rbStartProject.CheckedChanged += new global::System.EventHandler(this.StartProjectRadioButton_CheckedChanged);

			//
			//  rbStartExternalProgram
			//
			this.rbStartExternalProgram.AutoSize = true;
			this.rbStartExternalProgram.Location = new global::System.Drawing.Point(18, 44);
			this.rbStartExternalProgram.Name = "rbStartExternalProgram";
			this.rbStartExternalProgram.Size = new global::System.Drawing.Size(131, 17);
			this.rbStartExternalProgram.TabIndex = 2;
			this.rbStartExternalProgram.Text = "Start external program:";
			this.rbStartExternalProgram.UseVisualStyleBackColor = true;
			this.rbStartExternalProgram.CheckedChanged += new global::System.EventHandler(this.StartProjectRadioButton_CheckedChanged);

			//
			//  gbStartAction
			//
			this.gbStartAction.Controls.Add(this.btStartProgram);
			this.gbStartAction.Controls.Add(this.tbStartProgram);
			this.gbStartAction.Controls.Add(this.rbStartProject);
			this.gbStartAction.Controls.Add(this.rbStartExternalProgram);
			this.gbStartAction.Location = new global::System.Drawing.Point(3, 2);
			this.gbStartAction.Name = "gbStartAction";
			this.gbStartAction.Size = new global::System.Drawing.Size(595, 100);
			this.gbStartAction.TabIndex = 0;
			this.gbStartAction.TabStop = false;
			this.gbStartAction.Text = "Start Action";

			//
			//  btStartProgram
			//
			this.btStartProgram.Enabled = false;
			this.btStartProgram.Location = new global::System.Drawing.Point(553, 41);
			this.btStartProgram.Name = "btStartProgram";
			this.btStartProgram.Size = new global::System.Drawing.Size(27, 23);
			this.btStartProgram.TabIndex = 4;
			this.btStartProgram.Text = "...";
			this.btStartProgram.UseVisualStyleBackColor = true;
			this.btStartProgram.Click += new global::System.EventHandler(this.StartProgramButton_Click);

			//
			//  tbStartProgram
			//
			this.tbStartProgram.Enabled = false;
			this.tbStartProgram.Location = new global::System.Drawing.Point(161, 44);
			this.tbStartProgram.Name = "tbStartProgram";
			this.tbStartProgram.Size = new global::System.Drawing.Size(386, 20);
			this.tbStartProgram.TabIndex = 3;

			//
			//  gbStartOptions
			//
			this.gbStartOptions.Controls.Add(this.laCommandLineArgs);
			this.gbStartOptions.Controls.Add(this.tbCommandLineArgs);
			this.gbStartOptions.Location = new global::System.Drawing.Point(3, 108);
			this.gbStartOptions.Name = "gbStartOptions";
			this.gbStartOptions.Size = new global::System.Drawing.Size(595, 100);
			this.gbStartOptions.TabIndex = 5;
			this.gbStartOptions.TabStop = false;
			this.gbStartOptions.Text = "Start Options";

			//
			//  openFileDialog
			//
			this.openFileDialog.Filter = "Exe files (*.exe) |*.exe";

			//
			//  RunParameters
			//
			this.AcceptButton = this.btOK;
			this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.ClientSize = new global::System.Drawing.Size(607, 249);
			this.Controls.Add(this.gbStartOptions);
			this.Controls.Add(this.gbStartAction);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "RunParameters";
			this.ShowInTaskbar = false;
			this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Run Parameters";
			this.gbStartAction.ResumeLayout(false);
			this.gbStartAction.PerformLayout();
			this.gbStartOptions.ResumeLayout(false);
			this.gbStartOptions.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion
	}
}

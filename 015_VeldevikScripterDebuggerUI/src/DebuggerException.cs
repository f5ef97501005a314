/*
 * Shows a debugger exception message and lets the user toggle the debugger's break-on-exception
 * options. The two-argument constructor stores the debugger, copies its BreakOnExceptions and
 * BreakOnUnhandledExceptions options into the check boxes, and sizes the message label to fit the
 * text. Check box changes are written straight back to debugger.Options, except while LoadData is
 * filling them. The Evaluate Exception link only raises OnEvaluate.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// Represents a dialog box to display the current debugger exception.
    /// </summary>
    public class DebuggerException : Form
    {
        private IScriptDebuggerBase debugger;
        private string exceptionEvaluationExpression;
        /// <summary>
        /// True while LoadData sets the check boxes, so that their CheckedChanged handlers do not
        /// write the same values back.
        /// </summary>
        private bool loading;
        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private Label ExceptionMessageLabel;
        private Panel panel2;
        private Button CloseButton;
        private LinkLabel EvaluateExceptionLabel;
        private GroupBox groupBox1;
        private CheckBox BreakOnUnhandledExceptionsCheckBox;
        private CheckBox BreakOnExceptionsCheckBox;

        /// <summary>
        /// Creates new instance of the <see cref="DebuggerException"/> class.
        /// </summary>
        public DebuggerException()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates new instance of the <see cref="DebuggerException"/> class.
        /// </summary>
        /// <param name="debugger">Debugger where exception was occured.</param>
        /// <param name="exceptionMessage">Exception message.</param>
        public DebuggerException(IScriptDebuggerBase debugger, string exceptionMessage)
            :
            this()
        {
            this.debugger = debugger;

            LoadData(exceptionMessage);
        }

        /// <summary>
        /// Gets or sets the expression to evaluate current exception object.
        /// </summary>
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public string ExceptionEvaluationExpression
        {
            get
            {
                return exceptionEvaluationExpression;
            }

            set
            {
                exceptionEvaluationExpression = value;
                // The link is shown only for a non-empty expression; until this property is set,
                // it keeps the visibility the designer gave it.
                EvaluateExceptionLabel.Visible = !string.IsNullOrEmpty(value);
            }
        }

        private void SetMessageText(string text)
        {
            int oldHeight = ExceptionMessageLabel.Height;

            ExceptionMessageLabel.Text = text;

            // Leaves a gap on the right equal to the label's Left offset: with a parent 282 wide
            // and Left at 8, the width is 282 - 16 = 266.
            ExceptionMessageLabel.Width = ExceptionMessageLabel.Parent.Width - (ExceptionMessageLabel.Left + ExceptionMessageLabel.Left);

            Size size = new Size(ExceptionMessageLabel.Width, int.MaxValue); 

            // Measuring with unbounded height and WordBreak gives the height of the wrapped text
            // at that width.
            size = TextRenderer.MeasureText(ExceptionMessageLabel.Text, ExceptionMessageLabel.Font, size, TextFormatFlags.WordBreak);

            ExceptionMessageLabel.Height = size.Height;
                        
            // The dialog only grows. If the message needs 39 pixels and the label was 13, the
            // panel and the form both grow by 26; a shorter message leaves them unchanged.
            int dHeight = Math.Max(ExceptionMessageLabel.Height - oldHeight, 0);

            if (dHeight > 0)
            {
                ExceptionMessageLabel.Parent.Height += dHeight;
                Height += dHeight;                
            }
        }

        void LoadData(string exceptionMessage)
        {
            if(debugger != null)
            {
                // The finally block clears the flag even if reading Options throws, so later user
                // clicks are still saved.
                loading = true;

                try
                {
                    BreakOnExceptionsCheckBox.Checked = debugger.Options.BreakOnExceptions;
                    BreakOnUnhandledExceptionsCheckBox.Checked = debugger.Options.BreakOnUnhandledExceptions;
                }
                finally
                {
                    loading = false;
                }
            }

            // The message is set even when there is no debugger.
            SetMessageText(exceptionMessage);
        }

        void ExceptionMessageLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if(OnEvaluate != null)
            {
                // Raised only when a subscriber exists.
                OnEvaluate(this, new EventArgs());
            }
        }

        /// <summary>
        /// Event triggeres when user evaluates the current debugger exception.
        /// </summary>
        public event EventHandler OnEvaluate;

        private void BreakOnExceptionsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if(loading)
                return;

            debugger.Options.BreakOnExceptions = BreakOnExceptionsCheckBox.Checked;
        }

        private void BreakOnUnhandledExceptionsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if(loading)
                return;

            debugger.Options.BreakOnUnhandledExceptions = BreakOnUnhandledExceptionsCheckBox.Checked;
        }

        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.ExceptionMessageLabel = new Label();
            this.panel2 = new Panel();
            this.groupBox1 = new GroupBox();
            this.BreakOnUnhandledExceptionsCheckBox = new CheckBox();
            this.BreakOnExceptionsCheckBox = new CheckBox();
            this.CloseButton = new Button();
            this.EvaluateExceptionLabel = new LinkLabel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ExceptionMessageLabel);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(282, 29);
            this.panel1.TabIndex = 11;
            // 
            // ExceptionMessageLabel
            // 
            this.ExceptionMessageLabel.Location = new Point(8, 8);
            this.ExceptionMessageLabel.Margin = new Padding(2, 0, 2, 0);
            this.ExceptionMessageLabel.Name = "ExceptionMessageLabel";
            this.ExceptionMessageLabel.Size = new Size(33, 13);
            this.ExceptionMessageLabel.TabIndex = 11;
            this.ExceptionMessageLabel.Text = "label1";
            //
            // panel2
            // 
            this.panel2.Controls.Add(this.CloseButton);
            this.panel2.Controls.Add(this.EvaluateExceptionLabel);
            this.panel2.Controls.Add(this.groupBox1);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(0, 29);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(282, 143);
            this.panel2.TabIndex = 12;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.BreakOnUnhandledExceptionsCheckBox);
            this.groupBox1.Controls.Add(this.BreakOnExceptionsCheckBox);
            this.groupBox1.Location = new Point(8, 16);
            this.groupBox1.Margin = new Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new Padding(2);
            this.groupBox1.Size = new Size(262, 72);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Exception Settings";
            // 
            // BreakOnUnhandledExceptionsCheckBox
            // 
            this.BreakOnUnhandledExceptionsCheckBox.AutoSize = true;
            this.BreakOnUnhandledExceptionsCheckBox.Location = new Point(8, 44);
            this.BreakOnUnhandledExceptionsCheckBox.Margin = new Padding(2);
            this.BreakOnUnhandledExceptionsCheckBox.Name = "BreakOnUnhandledExceptionsCheckBox";
            this.BreakOnUnhandledExceptionsCheckBox.Size = new Size(181, 17);
            this.BreakOnUnhandledExceptionsCheckBox.TabIndex = 5;
            this.BreakOnUnhandledExceptionsCheckBox.Text = "Break On Unhandled Exceptions";
            this.BreakOnUnhandledExceptionsCheckBox.UseVisualStyleBackColor = true;
            this.BreakOnUnhandledExceptionsCheckBox.CheckedChanged += new EventHandler(BreakOnUnhandledExceptionsCheckBox_CheckedChanged);
            // 
            // BreakOnExceptionsCheckBox
            // 
            this.BreakOnExceptionsCheckBox.AutoSize = true;
            this.BreakOnExceptionsCheckBox.Location = new Point(8, 21);
            this.BreakOnExceptionsCheckBox.Margin = new Padding(2);
            this.BreakOnExceptionsCheckBox.Name = "BreakOnExceptionsCheckBox";
            this.BreakOnExceptionsCheckBox.Size = new Size(126, 17);
            this.BreakOnExceptionsCheckBox.TabIndex = 4;
            this.BreakOnExceptionsCheckBox.Text = "Break On Exceptions";
            this.BreakOnExceptionsCheckBox.UseVisualStyleBackColor = true;
            this.BreakOnExceptionsCheckBox.CheckedChanged += new EventHandler(BreakOnExceptionsCheckBox_CheckedChanged);
            // 
            // CloseButton
            // 
            this.CloseButton.DialogResult = DialogResult.Cancel;
            this.CloseButton.FlatStyle = FlatStyle.System;
            this.CloseButton.Location = new Point(195, 108);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new Size(75, 23);
            this.CloseButton.TabIndex = 10;
            this.CloseButton.Text = "Close";
            // 
            // EvaluateExceptionLabel
            // 
            this.EvaluateExceptionLabel.AutoSize = true;
            this.EvaluateExceptionLabel.Location = new Point(8, 113);
            this.EvaluateExceptionLabel.Margin = new Padding(2, 0, 2, 0);
            this.EvaluateExceptionLabel.Name = "EvaluateExceptionLabel";
            this.EvaluateExceptionLabel.Size = new Size(99, 13);
            this.EvaluateExceptionLabel.TabIndex = 11;
            this.EvaluateExceptionLabel.TabStop = true;
            this.EvaluateExceptionLabel.Text = "Evaluate Exception";
            this.EvaluateExceptionLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(ExceptionMessageLabel_LinkClicked);
            // 
            // DebuggerException
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(282, 172);
            this.CancelButton = CloseButton;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;            
            this.Margin = new Padding(2, 2, 2, 2);
            this.Name = "DebuggerException";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Debugger Exception";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Releases all resources used by this <see cref="DebuggerException"/>.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

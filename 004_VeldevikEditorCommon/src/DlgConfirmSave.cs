/*
 * A fixed-size prompt that lists unsaved item names and lets the user answer with Yes, No or
 * Cancel, whose DialogResult values close the form and tell the caller the choice; Escape maps to
 * Cancel through CancelButton.
 */
namespace Veldevik.Editor.Common;

using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Defines the confirmation save form.
/// </summary>
public class DlgConfirmSave : Form
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ListBox lbUnsavedFiles;
    private System.Windows.Forms.Button btYes;
    private System.Windows.Forms.Button btNo;
    private System.Windows.Forms.Button btCancel;

    /// <summary>
    /// Initializes a new instance of the <see cref="DlgConfirmSave"/> class.
    /// </summary>
    public DlgConfirmSave()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DlgConfirmSave"/> class
    /// with the given title and unsaved files.
    /// </summary>
    /// <param name="title">Form title.</param>
    /// <param name="unsavedFiles">Unsaved file collection.</param>
    public DlgConfirmSave(
        string title,
        IList<string> unsavedFiles)
        : this()
    {
        Text = title;
        // The list box exists only after the chained this() has run InitializeComponent; items are
        // added in the caller's order, and a null collection makes the foreach throw.
        lbUnsavedFiles.Items.Clear();
        foreach (var item in unsavedFiles)
        {
            lbUnsavedFiles.Items.Add(item);
        }
    }

    // <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        label1 = new System.Windows.Forms.Label();
        lbUnsavedFiles = new System.Windows.Forms.ListBox();
        btYes = new System.Windows.Forms.Button();
        btNo = new System.Windows.Forms.Button();
        btCancel = new System.Windows.Forms.Button();
        SuspendLayout();

        // label1
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(9, 20);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(183, 13);
        label1.TabIndex = 0;
        label1.Text = "&Save changes to the following items?";

        // lbUnsavedFiles
        lbUnsavedFiles.FormattingEnabled = true;
        lbUnsavedFiles.Location = new System.Drawing.Point(12, 39);
        lbUnsavedFiles.Name = "lbUnsavedFiles";
        lbUnsavedFiles.Size = new System.Drawing.Size(418, 186);
        lbUnsavedFiles.TabIndex = 1;

        // btYes
        btYes.DialogResult = DialogResult.Yes;
        btYes.Location = new System.Drawing.Point(157, 251);
        btYes.Name = "btYes";
        btYes.Size = new System.Drawing.Size(88, 26);
        btYes.TabIndex = 2;
        btYes.Text = "&Yes";
        btYes.UseVisualStyleBackColor = true;

        // btNo
        btNo.DialogResult = DialogResult.No;
        btNo.Location = new System.Drawing.Point(250, 251);
        btNo.Name = "btNo";
        btNo.Size = new System.Drawing.Size(88, 26);
        btNo.TabIndex = 3;
        btNo.Text = "&No";
        btNo.UseVisualStyleBackColor = true;

        // btCancel
        btCancel.DialogResult = DialogResult.Cancel;
        btCancel.Location = new System.Drawing.Point(343, 251);
        btCancel.Name = "btCancel";
        btCancel.Size = new System.Drawing.Size(88, 26);
        btCancel.TabIndex = 4;
        btCancel.Text = "Cancel";
        btCancel.UseVisualStyleBackColor = true;

        // DlgConfirmSave
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btCancel;
        ClientSize = new System.Drawing.Size(443, 291);
        Controls.Add(btCancel);
        Controls.Add(btNo);
        Controls.Add(btYes);
        Controls.Add(lbUnsavedFiles);
        Controls.Add(label1);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "DlgConfirmSave";
        ShowIcon = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Save Confirmation";
        ResumeLayout(false);
        PerformLayout();
    }
}

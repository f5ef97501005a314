/*
 * Collects the language, project type, name and location for a new project and hands them back
 * through ProjectData, which reads the controls when queried. The constructor narrows the global
 * item list to the supported types; Load fills the languages, which through SelectedIndexChanged
 * fills the types, and then applies any initial data. Changing the type or picking a folder reruns
 * the name suggestion, which appends the lowest free number to the type's base name by checking
 * folders under the location.
 */
namespace Veldevik.Editor.Common;

using Veldevik.Common.Projects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Defines the new project wizard form.
/// </summary>
public class DlgNewProject : Form
{
    private ProjectCreationData projectData;
    private string[] supportedLanguages;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label laProjectType;
    private System.Windows.Forms.ComboBox cbProjectType;
    private System.Windows.Forms.TextBox tbProjectName;
    private System.Windows.Forms.Label laProjectName;
    private System.Windows.Forms.TextBox tbLocation;
    private System.Windows.Forms.Label laProjectLocation;
    private System.Windows.Forms.Button btCreate;
    private System.Windows.Forms.Button btCancel;
    private System.Windows.Forms.Label laProjectLanguage;
    private System.Windows.Forms.ComboBox cbProjectLanguage;
    private System.Windows.Forms.Button btProjectLocation;
    private IList<ProjectCreationData> projectItems = new List<ProjectCreationData>();

    /// <summary>
    /// Initializes a new instance of the <see cref="DlgNewProject"/> class.
    /// </summary>
    public DlgNewProject()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DlgNewProject"/> class.
    /// </summary>
    /// <param name="projectData">Project template info.</param>
    /// <param name="supportedLanguages">Supported language list.</param>
    /// <param name="supportedProjectTypes">Supported project types.</param>
    public DlgNewProject(
        ProjectCreationData projectData,
        string[] supportedLanguages,
        string[] supportedProjectTypes)
        : this()
    {
        this.projectData = projectData;
        this.supportedLanguages = supportedLanguages;
        // An item is kept when its ProjectType occurs as a substring of any supported entry, so a
        // supported "WindowsFormsApp" keeps "WindowsFormsApp" but not "WindowsApp".
        projectItems = ProjectTypes.ProjectItems.Where(
            x => supportedProjectTypes.Any(b => b.Contains(x.ProjectType))).ToList();
    }

    /// <summary>
    /// Gets project creation data.
    /// </summary>
    public ProjectCreationData ProjectData
    {
        get
        {
            // Rebuilt from the controls on every read, replacing the initial data in the field;
            // the type is found by matching the visible description text, and the template path
            // comes from the selected item.
            projectData = default(ProjectCreationData);
            projectData.Language = Language;
            var selectedItem = projectItems.Where(x => x.Description == cbProjectType.Text).FirstOrDefault();
            projectData.ProjectType = selectedItem.ProjectType;
            projectData.ProjectName = tbProjectName.Text;
            projectData.ProjectLocation = tbLocation.Text;
            projectData.TemplatePath = CurrentProjectData.TemplatePath;
            return projectData;
        }
    }

    private ProjectCreationData CurrentProjectData
    {
        get
        {
            // Guards the -1 index seen when nothing is selected; items are matched by description
            // because the combo holds only description strings.
            if ((cbProjectType.SelectedIndex >= 0) &&
                cbProjectType.SelectedIndex < cbProjectType.Items.Count)
            {
                return projectItems.Where(x => x.Description == (cbProjectType.SelectedItem as string)).FirstOrDefault();
            }

            return default(ProjectCreationData);
        }
    }

    private string Language => cbProjectLanguage.Text;

    private void DlgNewProject_Load(object? sender, EventArgs e)
    {
        // Attached before the languages are filled so that selecting index 0 there raises it and
        // fills the type list, which LoadFromData needs in order to select a type.
        cbProjectLanguage.SelectedIndexChanged += ProjectLanguage_SelectedIndexChanged;
        FillProjectLanguages();
        LoadFromData();
    }

    private void ProjectLanguage_SelectedIndexChanged(object? sender, EventArgs e)
    {
        FillProjectTypes();
    }

    private void LoadFromData()
    {
        if (!string.IsNullOrEmpty(projectData.Language))
        {
            cbProjectLanguage.Text = projectData.Language;
        }

        if (!string.IsNullOrEmpty(projectData.ProjectLocation))
        {
            tbLocation.Text = projectData.ProjectLocation;
        }

        if (!string.IsNullOrEmpty(projectData.ProjectType))
        {
            // Maps the stored type to its description and selects that entry; an unknown type
            // looks up the empty string, IndexOf gives -1 and the selection is cleared.
            cbProjectType.SelectedIndex = cbProjectType.Items.IndexOf(projectItems.Where(x => x.ProjectType == projectData.ProjectType).Select(x => x.Description).FirstOrDefault() ?? string.Empty);
        }

        if (!string.IsNullOrEmpty(projectData.ProjectName))
        {
            tbProjectName.Text = projectData.ProjectName;
        }
    }

    private void FillProjectLanguages()
    {
        foreach (var item in supportedLanguages)
        {
            cbProjectLanguage.Items.Add(item);
        }

        // Needs at least one language, since index 0 on an empty list throws.
        cbProjectLanguage.SelectedIndex = 0;
    }

    private void FillProjectTypes()
    {
        var index = cbProjectType.SelectedIndex;

        try
        {
            cbProjectType.Items.Clear();
            var vbMode = string.Compare(cbProjectLanguage.SelectedItem.ToString(), "Visual Basic") == 0;

            foreach (var item in projectItems)
            {
                // Visual Basic hides the MauiApp type; the comparison is exact and case-sensitive.
                if (vbMode && (string.Compare(item.ProjectType, "MauiApp") == 0))
                {
                    continue;
                }

                cbProjectType.Items.Add(item.Description);
            }
        }
        finally
        {
            // Restores the old position clamped to the new count: index 5 with only 5 items left
            // becomes 4, and an empty list or a previous -1 gives -1. A changed index runs the
            // type handler, which resets the name.
            cbProjectType.SelectedIndex = Math.Min(index, cbProjectType.Items.Count - 1);
        }
    }

    private void ProjectLocationButton_Click(object? sender, EventArgs e)
    {
        using (var dlg = new FolderBrowserDialog())
        {
            // Starts the browser at the current location when it exists, otherwise at the
            // application's startup folder.
            dlg.SelectedPath = !string.IsNullOrEmpty(tbLocation.Text) && Directory.Exists(tbLocation.Text) ? tbLocation.Text : Application.StartupPath;
            if ((dlg.ShowDialog() == DialogResult.OK) && !string.IsNullOrWhiteSpace(dlg.SelectedPath))
            {
                tbLocation.Text = dlg.SelectedPath;
                // false keeps the typed name unless a folder of that name already exists at the
                // new location.
                UpdateProjectName(false);
            }
        }
    }

    private void ProjectTypeComboBox_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // A new type always replaces the name with the next free numbered base name of that type.
        UpdateProjectName(true);
    }

    private void UpdateProjectName(bool useBase)
    {
        var newName = tbProjectName.Text;

        FindUniqueName(CurrentProjectData.ProjectName, ref newName, useBase);

        tbProjectName.Text = newName;
    }

    private void FindUniqueName(string baseName, ref string newName, bool useBase)
    {
        // We look for a name like "{baseName}{#}" that doesn't exist and use it to prefill
        // the project name.

        var i = 1;

        // With base "ConsoleApp", useBase true starts at "ConsoleApp1" and moves to "ConsoleApp2"
        // if that folder exists; useBase false keeps a typed "Foo" when free, but if "Foo" exists
        // the loop jumps straight to "ConsoleApp2", since i is incremented before the first retry.
        var result = string.IsNullOrEmpty(newName) | useBase ? baseName + i.ToString() : newName;

        while (!IsNameUnique(tbLocation.Text, result))
        {
            i++;
            result = baseName + i.ToString();
        }

        newName = result;
    }

    private bool IsNameUnique(string path, string name)
    {
        // A missing or empty path counts every name as unique, so the loop in FindUniqueName stops
        // at its first candidate.
        if (!string.IsNullOrEmpty(path) && Directory.Exists(path) &&
            Directory.GetDirectories(path) is { } directoryNames)
        {
            foreach (var item in directoryNames)
            {
                // Compares the folder name itself, ignoring case as the file system does.
                if (string.Equals(Path.GetFileName(item), name, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
        }

        return true;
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
        laProjectType = new System.Windows.Forms.Label();
        cbProjectType = new System.Windows.Forms.ComboBox();
        tbProjectName = new System.Windows.Forms.TextBox();
        laProjectName = new System.Windows.Forms.Label();
        tbLocation = new System.Windows.Forms.TextBox();
        laProjectLocation = new System.Windows.Forms.Label();
        btCreate = new System.Windows.Forms.Button();
        btCancel = new System.Windows.Forms.Button();
        laProjectLanguage = new System.Windows.Forms.Label();
        cbProjectLanguage = new System.Windows.Forms.ComboBox();
        btProjectLocation = new System.Windows.Forms.Button();
        SuspendLayout();

        // laProjectType
        laProjectType.AutoSize = true;
        laProjectType.Location = new System.Drawing.Point(12, 50);
        laProjectType.Name = "laProjectType";
        laProjectType.Size = new System.Drawing.Size(67, 13);
        laProjectType.TabIndex = 0;
        laProjectType.Text = "Project Type";

        // cbProjectType
        cbProjectType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cbProjectType.FormattingEnabled = true;
        cbProjectType.Location = new System.Drawing.Point(15, 66);
        cbProjectType.Name = "cbProjectType";
        cbProjectType.Size = new System.Drawing.Size(411, 21);
        cbProjectType.TabIndex = 1;
        cbProjectType.SelectedIndexChanged += ProjectTypeComboBox_SelectedIndexChanged;

        // tbProjectName
        tbProjectName.Location = new System.Drawing.Point(15, 106);
        tbProjectName.Name = "tbProjectName";
        tbProjectName.Size = new System.Drawing.Size(411, 20);
        tbProjectName.TabIndex = 5;

        // laProjectName
        laProjectName.AutoSize = true;
        laProjectName.Location = new System.Drawing.Point(12, 90);
        laProjectName.Name = "laProjectName";
        laProjectName.Size = new System.Drawing.Size(71, 13);
        laProjectName.TabIndex = 4;
        laProjectName.Text = "Project Name";

        // tbLocation
        tbLocation.Location = new System.Drawing.Point(15, 147);
        tbLocation.Name = "tbLocation";
        tbLocation.Size = new System.Drawing.Size(371, 20);
        tbLocation.TabIndex = 7;

        // laProjectLocation
        laProjectLocation.AutoSize = true;
        laProjectLocation.Location = new System.Drawing.Point(12, 131);
        laProjectLocation.Name = "laProjectLocation";
        laProjectLocation.Size = new System.Drawing.Size(48, 13);
        laProjectLocation.TabIndex = 6;
        laProjectLocation.Text = "Location";

        // btCreate
        btCreate.DialogResult = System.Windows.Forms.DialogResult.OK;
        btCreate.Location = new System.Drawing.Point(275, 256);
        btCreate.Name = "btCreate";
        btCreate.Size = new System.Drawing.Size(75, 23);
        btCreate.TabIndex = 10;
        btCreate.Text = "Create";
        btCreate.UseVisualStyleBackColor = true;

        // btCancel
        btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btCancel.Location = new System.Drawing.Point(356, 256);
        btCancel.Name = "btCancel";
        btCancel.Size = new System.Drawing.Size(75, 23);
        btCancel.TabIndex = 11;
        btCancel.Text = "Cancel";
        btCancel.UseVisualStyleBackColor = true;

        // laProjectLanguage
        laProjectLanguage.AutoSize = true;
        laProjectLanguage.Location = new System.Drawing.Point(12, 9);
        laProjectLanguage.Name = "laProjectLanguage";
        laProjectLanguage.Size = new System.Drawing.Size(55, 13);
        laProjectLanguage.TabIndex = 12;
        laProjectLanguage.Text = "Language";

        // cbProjectLanguage
        cbProjectLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cbProjectLanguage.FormattingEnabled = true;
        cbProjectLanguage.Location = new System.Drawing.Point(15, 26);
        cbProjectLanguage.Name = "cbProjectLanguage";
        cbProjectLanguage.Size = new System.Drawing.Size(411, 21);
        cbProjectLanguage.TabIndex = 13;

        // btProjectLocation
        btProjectLocation.Location = new System.Drawing.Point(392, 145);
        btProjectLocation.Name = "btProjectLocation";
        btProjectLocation.Size = new System.Drawing.Size(34, 23);
        btProjectLocation.TabIndex = 14;
        btProjectLocation.Text = "...";
        btProjectLocation.UseVisualStyleBackColor = true;
        btProjectLocation.Click += ProjectLocationButton_Click;

        // DlgNewProject
        AcceptButton = btCreate;
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btCancel;
        ClientSize = new System.Drawing.Size(443, 291);
        Controls.Add(btProjectLocation);
        Controls.Add(cbProjectLanguage);
        Controls.Add(laProjectLanguage);
        Controls.Add(btCancel);
        Controls.Add(btCreate);
        Controls.Add(tbLocation);
        Controls.Add(laProjectLocation);
        Controls.Add(tbProjectName);
        Controls.Add(laProjectName);
        Controls.Add(cbProjectType);
        Controls.Add(laProjectType);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "DlgNewProject";
        ShowIcon = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Create New Project";
        Load += DlgNewProject_Load;
        ResumeLayout(false);
        PerformLayout();
    }
}

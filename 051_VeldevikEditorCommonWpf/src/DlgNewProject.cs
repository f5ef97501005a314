/*
 * Collects the settings for a new project: a language, one of a fixed catalogue of project types,
 * a name and a parent folder. ProjectTypes holds the catalogue, and the constructor filters it
 * down to the types the caller supports. On load, the combo boxes are filled before the caller's
 * values are applied. Changing the type or the folder regenerates the name so it does not match an
 * existing subfolder of the chosen location. The caller reads ProjectData after the Create button
 * sets DialogResult.
 */
using Veldevik.Common.Projects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;


namespace Veldevik.Editor.Common.Wpf
{
    /// <summary>
    /// Defines the supported project types
    /// </summary>
    public static class ProjectTypes
    {
        public static string[] SupportedProjectTypes = new string[] { "BlankProject", "ConsoleApp", "ClassLibrary", "WindowsFormsApp", "WPFApp" };

        public static string[] SupportedLanguages = new string[] { "C#", "Visual Basic", "TypeScript", "JavaScript" };

        /// <summary>
        /// Each item's description is the text shown in the type combo box, and the dialog later
        /// finds items either by that text or by their ProjectType.
        /// </summary>
        public static ProjectCreationData[] ProjectItems = new ProjectCreationData[]
        {
            new ProjectCreationData(string.Empty, "BlankProject", "Project", string.Empty, "Blank Project", @"{0}\Project1"),
            new ProjectCreationData(string.Empty, "ConsoleApp", "ConsoleApp", string.Empty, "Console App", @"{0}\ConsoleApp1"),
            new ProjectCreationData(string.Empty, "ClassLibrary", "ClassLibrary", string.Empty, "Class Library", @"{0}\ClassLibrary1"),
            new ProjectCreationData(string.Empty, "WindowsFormsApp", "WindowsFormsApp", string.Empty, "Windows Forms App", @"{0}\WindowsFormsApp1"),
            new ProjectCreationData(string.Empty, "WPFApp", "WpfApp", string.Empty, "WPF App", @"{0}\WpfApp1"),
            new ProjectCreationData(string.Empty, "WindowsApp", "WindowsApp", string.Empty, "Windows App", @"{0}\WindowsApp1")
        };
    }

    /// <summary>
    /// Defines the dialog for creation a new .NET project
    /// </summary>
    public partial class DlgNewProject : Window
    {
        /// <summary>
        /// Provides list of project items
        /// </summary>
        private IList<ProjectCreationData> projectItems = new List<ProjectCreationData>();

        /// <summary>
        /// Holds the caller's initial values until LoadFromData applies them; the ProjectData
        /// getter replaces it with a freshly built object.
        /// </summary>
        private ProjectCreationData projectData;

        private string[] supportedLanguages;

        public DlgNewProject()
        {
            this.InitializeComponent();
        }

        public DlgNewProject(ProjectCreationData projectData, string[] supportedLanguages, string[] supportedProjectTypes)
            :
            this()
        {
            this.projectData = projectData;
            this.supportedLanguages = supportedLanguages;

            // An item is kept when its ProjectType is an ordinal substring of any supported entry,
            // so the supported entry "WPFApp" keeps the WPFApp item. Catalogue order is preserved,
            // and the combo box indices rely on that order.
            this.projectItems = ProjectTypes.ProjectItems.Where(x => supportedProjectTypes.Any(
                                                                        b => b.Contains(x.ProjectType))).ToList();
        }

        public ProjectCreationData ProjectData
        {
            get
            {
                // Each read builds a new object from the current controls, so the result reflects
                // the dialog at the moment of reading.
                this.projectData = new ProjectCreationData();
                this.projectData.Language = this.ProjectLanguage;
                // Matched by description text; if no item matches, the default item leaves the
                // project type null.
                var selectedProjectData = this.projectItems.Where(x => x.Description == this.cbProjectType.Text).FirstOrDefault();
                this.projectData.ProjectType = selectedProjectData.ProjectType;
                this.projectData.ProjectName = this.tbProjectName.Text;
                this.projectData.ProjectLocation = this.tbLocation.Text;
                // The template path comes from the item at the selected index, whereas the project
                // type above came from a lookup by description text.
                this.projectData.TemplatePath = this.CurrentProjectData.TemplatePath;
                return this.projectData;
            }
        }

        private ProjectCreationData CurrentProjectData
        {
            get
            {
                // The bounds check covers a cleared selection (-1), which yields a new empty
                // ProjectCreationData. Combo box index i equals projectItems index i because
                // FillProjectTypes adds descriptions in list order.
                if (this.cbProjectType.SelectedIndex >= 0 && this.cbProjectType.SelectedIndex < this.cbProjectType.Items.Count)
                {
                    return this.projectItems[this.cbProjectType.SelectedIndex];
                }

                return new ProjectCreationData();
            }
        }

        private string ProjectLanguage
        {
            get
            {
                return this.cbProjectLanguage.Text;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both lists are filled and given a first selection before LoadFromData runs, so the
            // caller's values overwrite these defaults rather than being replaced by them.
            this.FillProjectLanguages();
            this.FillProjectTypes();
            this.LoadFromData();
        }

        private void LoadFromData()
        {
            if (!string.IsNullOrEmpty(this.projectData.Language))
            {
                this.cbProjectLanguage.Text = this.projectData.Language;
            }

            // Location is applied before the project type, so a name regenerated on the type
            // change is checked against the caller's folder.
            if (!string.IsNullOrEmpty(this.projectData.ProjectLocation))
            {
                this.tbLocation.Text = this.projectData.ProjectLocation;
            }

            if (!string.IsNullOrEmpty(this.projectData.ProjectType))
            {
                var dataItem = this.projectItems.Where(x => x.ProjectType == this.projectData.ProjectType).FirstOrDefault();
                // A -1 index from IndexOf leaves the combo box with no selection.
                var index = this.projectItems.IndexOf(dataItem);
                this.cbProjectType.SelectedIndex = index;
            }

            // The name is applied last so it replaces any name generated when the project type
            // selection changed.
            if (!string.IsNullOrEmpty(this.projectData.ProjectName))
            {
                this.tbProjectName.Text = this.projectData.ProjectName;
            }
        }

        private void FillProjectLanguages()
        {
            foreach (var lang in this.supportedLanguages)
            {
                this.cbProjectLanguage.Items.Add(lang);
            }

            this.cbProjectLanguage.SelectedIndex = 0;
        }

        private void FillProjectTypes()
        {
            foreach (var data in this.projectItems)
            {
                this.cbProjectType.Items.Add(data.Description);
            }

            this.cbProjectType.SelectedIndex = 0;
        }

        private void UpdateProjectName(bool useBase)
        {
            var name = this.tbProjectName.Text;
            // The selected type's ProjectName is the base for generated names.
            this.FindUniqueName(this.CurrentProjectData.ProjectName, ref name, useBase);
            this.tbProjectName.Text = name;
        }

        private void FindUniqueName(string baseName, ref string newName, bool useBase)
        {
            int index = 1;
            // With useBase true or an empty name, the first candidate is the base name plus 1;
            // otherwise the typed name is tried first. Example: base "ConsoleApp" with folders
            // ConsoleApp1 and ConsoleApp2 present gives ConsoleApp3. If a typed name is taken, the
            // first fallback tried is the base name followed by 2.
            string name = (string.IsNullOrEmpty(newName) || useBase) ? baseName + index : newName;
            while (!this.IsNameUnique(this.tbLocation.Text, name))
            {
                index++;
                name = baseName + index;
            }

            newName = name;
        }

        private bool IsNameUnique(string path, string name)
        {
            // A blank or missing location makes every name count as unique. Only direct
            // subdirectories are compared; files with the same name are not.
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                var list = Directory.GetDirectories(path);
                foreach (var item in list)
                {
                    // Compares the folder name itself, ignoring case as the file system does.
                    if (string.Equals(Path.GetFileName(item), name, StringComparison.OrdinalIgnoreCase))
                        return false;
                }
            }

            return true;
        }

        private void ProjectLocationButton_Click(object sender, RoutedEventArgs e)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                // The browser starts at the current location when it exists, otherwise at the
                // application's base directory.
                folderBrowserDialog.SelectedPath = !string.IsNullOrEmpty(this.tbLocation.Text) && Directory.Exists(this.tbLocation.Text) ? this.tbLocation.Text : AppDomain.CurrentDomain.BaseDirectory;

                System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                {
                    this.tbLocation.Text = folderBrowserDialog.SelectedPath;
                    // Passing false keeps a typed name if it is still free in the new folder.
                    this.UpdateProjectName(false);
                }
            }
        }

        private void ProjectTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new type always regenerates the name from that type's base, discarding what was
            // typed.
            this.UpdateProjectName(true);
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, after which the caller
            // reads ProjectData.
            this.DialogResult = true;
        }
    }
}

/*
 * A project: a named set of files that belong together.
 */
namespace Veldevik.Common.Projects
{
    public abstract class Project
    {
        /// <summary>
        /// Gets the default extension of the project's files, without the dot.
        /// </summary>
        public abstract string DefaultExtension { get; }

        /// <summary>
        /// Gets or sets the path of the project file.
        /// </summary>
        public string ProjectFileName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the project's name (the project file's name without extension when not set).
        /// </summary>
        public string ProjectName
        {
            get => string.IsNullOrEmpty(projectName) ? System.IO.Path.GetFileNameWithoutExtension(ProjectFileName ?? string.Empty) : projectName;
            set => projectName = value;
        }

        /// <summary>
        /// Gets the files of the project.
        /// </summary>
        public System.Collections.Generic.IList<string> Files { get; } = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Gets or sets whether the project changed since it was loaded or saved.
        /// </summary>
        public bool IsModified { get; set; }

        /// <summary>
        /// Gets whether the project stands for a folder rather than a project file.
        /// </summary>
        public virtual bool IsFolder => false;

        private string projectName;

        /// <summary>
        /// Determines if a name is a file of this kind of project.
        /// </summary>
        protected virtual bool IsProjectFile(string fileName)
        {
            return fileName.EndsWith("." + DefaultExtension, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}

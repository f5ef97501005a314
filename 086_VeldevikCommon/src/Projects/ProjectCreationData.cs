/*
 * What the new-project dialogs collect: language, project type, name, location, template and description.
 */
namespace Veldevik.Common.Projects
{
    public struct ProjectCreationData
    {
        public ProjectCreationData(string language, string projectType, string projectName, string templatePath,
            string description, string projectLocation)
        {
            Language = language;
            ProjectType = projectType;
            ProjectName = projectName;
            TemplatePath = templatePath;
            Description = description;
            ProjectLocation = projectLocation;
        }

        public string Language { get; set; }

        public string ProjectType { get; set; }

        public string ProjectName { get; set; }

        public string TemplatePath { get; set; }

        public string Description { get; set; }

        public string ProjectLocation { get; set; }
    }
}

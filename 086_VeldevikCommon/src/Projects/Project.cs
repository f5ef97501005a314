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
        /// Determines if a name is a file of this kind of project.
        /// </summary>
        protected virtual bool IsProjectFile(string fileName)
        {
            return fileName.EndsWith("." + DefaultExtension, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}

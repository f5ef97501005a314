using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common.Python
{
    /// <summary>
    /// A Python language project.
    /// </summary>
    public class PythonProject : DotNetProject
    {
        /// <summary>
        /// Gets the default extension of the project file.
        /// </summary>
        public override string DefaultExtension => "py";

        /// <summary>
        /// Determines if a name is a valid Python project file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        protected override bool IsProjectFile(string fileName)
        {
            // The check is case-sensitive and culture-sensitive, so ".PY" is not accepted.
            return fileName.EndsWith(".py");
        }
    }
}

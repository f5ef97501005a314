using System.Collections.Generic;

namespace Veldevik.Scripter
{
    /// <summary>
    /// The script source a script run compiles: a project, a file or code.
    /// </summary>
    public interface IScriptSourceBase
    {
        /// <summary>
        /// Gets the project file name, if the source was loaded from a project.
        /// </summary>
        string ProjectFileName { get; }

        /// <summary>
        /// Gets the source files.
        /// </summary>
        IList<string> Files { get; }

        /// <summary>
        /// Gets the main script file.
        /// </summary>
        string ScriptFile { get; }

        /// <summary>
        /// Gets a value indicating whether the source comes from a project.
        /// </summary>
        bool HasProject { get; }

        /// <summary>
        /// Gets a value indicating whether the source has a script file.
        /// </summary>
        bool HasScriptFile { get; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Scripter;

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Represents interface to abstraction of script source.
    /// </summary>
    public interface IScriptSource : IScriptSourceBase, ICloneable, IEquatable<IScriptSource>
    {
        /// <summary>
        /// Gets or sets the name of the script project. Project name is used only for debugging and documentation purposes.
        /// </summary>
        string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets the file name of the script file (.cs, .py, .bas, etc) that must be launched when debugging starts.
        /// </summary>
        /// <remarks>
        /// StartupFile is the one of the files in <see cref="Files"/> collection.
        /// </remarks>
        string StartupFile { get; set; }

        /// <summary>
        /// Gets or sets the path to the directory containing framework assemblies that must be referenced when compiling the code.
        /// </summary>
        /// <remarks>
        /// All assemblies in this directory will be added to the references when compiling. The variable %ProgramFiles% in this property will be replaced with the program files path.
        /// </remarks>
        string FrameworkPath { get; set; }

        /// <summary>
        /// Gets collection of file names that contain source code to compile.
        /// </summary>
        IList<string> Files { get; }

        /// <summary>
        /// Gets collection of assemblies, libraries and other external components to reference when compiling the code.
        /// </summary>
        IList<string> References { get; }

        /// <summary>
        /// Gets the list of the namespace names to be imported when executing a script.
        /// </summary>
        IList<string> Imports { get; }

        /// <summary>
        /// Gets the list of the directories to search for the references.
        /// </summary>
        IList<string> ReferencesSearchPaths { get; }

        /// <summary>
        /// Gets the list of the directories to search for the assembly module references.
        /// </summary>
        IList<string> ModulesSearchPaths { get; }

        /// <summary>
        /// Gets the script code set by FromScriptCode.
        /// </summary>
        string ScriptCode { get; }

        /// <summary>
        /// Gets the expression set by FromExpression.
        /// </summary>
        string Expression { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IScriptSource"/> has changes since the last check or not.
        /// </summary>
        bool Changed { get; set; }

        /// <summary>
        /// Resets the state of members of the <see cref="IScriptSource"/> to default values.
        /// </summary>
        void Reset();

        /// <summary>
        /// Opens the script project file from which to load properties.
        /// </summary>
        /// <param name="projectFileName">The project file name without extension.</param>
        /// <returns>The <see cref="IScriptSource"/> being created.</returns>
        IScriptSource FromScriptProject(string projectFileName);

        /// <summary>
        /// Opens the script file from which to load <see cref="Files"/> property.
        /// </summary>
        /// <param name="fileName">The file name of script file.</param>
        /// <returns>The <see cref="IScriptSource"/> being created.</returns>
        IScriptSource FromScriptFile(string fileName);

        /// <summary>
        /// Gets the script source code.
        /// </summary>
        /// <param name="scriptCode">The script source code.</param>
        /// <returns>The <see cref="IScriptSource"/> being created.</returns>
        IScriptSource FromScriptCode(string scriptCode);

        /// <summary>
        /// Gets the expression run source (the expression is wrapped into an assembly).
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The <see cref="IScriptSource"/> being created.</returns>
        IScriptSource FromExpression(string expression);

        /// <summary>
        /// Gets last modified date of the file.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <returns>The date when file is modifed.</returns>
        DateTime GetLastModifiedDate(string fileName);

        /// <summary>
        /// Determines whether the specified <see cref="IScriptSource"/> has been modifed.
        /// </summary>
        /// <param name="other">The script source.</param>
        /// <returns>
        /// <c>True</c> if the specified <see cref="IScriptSource"/> has been modifed; <c>false</c> otherwise.
        /// </returns>
        bool HasBeenModified(IScriptSource other);
    }
}

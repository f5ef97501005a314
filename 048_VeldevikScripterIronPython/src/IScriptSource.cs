using System;
using System.Collections.Generic;
using Veldevik.Common.Python;

namespace Veldevik.Scripter.IronPython
{
    /// <summary>
    /// What a script run runs: files, a project, code or an expression, with references, imports
    /// and search paths.
    /// </summary>
    public interface IScriptSource : IScriptSourceBase, ICloneable, IEquatable<IScriptSource>
    {
        string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets the file that runs when the project starts (one of <see cref="IScriptSourceBase.Files"/>).
        /// </summary>
        string StartupFile { get; set; }

        string FrameworkPath { get; set; }

        /// <summary>
        /// Gets or sets the frameworks whose default assemblies the script references.
        /// </summary>
        Framework ReferencedFrameworks { get; set; }

        IList<string> References { get; }

        IList<string> Imports { get; }

        IList<string> ReferencesSearchPaths { get; }

        IList<string> ModulesSearchPaths { get; }

        string ScriptCode { get; }

        string Expression { get; }

        bool HasScriptCode { get; }

        bool HasExpression { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the source changed since the last compile.
        /// </summary>
        bool Changed { get; set; }

        void Reset();

        IScriptSource FromScriptProject(string projectFileName);

        IScriptSource FromScriptFile(string fileName);

        IScriptSource FromScriptCode(string scriptCode);

        IScriptSource FromScriptCode(string scriptCode, string fileName);

        IScriptSource FromExpression(string expression);

        DateTime GetLastModifiedDate(string fileName);

        bool HasBeenModified(IScriptSource other);
    }
}

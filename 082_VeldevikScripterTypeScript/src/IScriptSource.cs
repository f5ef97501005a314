using System;
using System.Collections.Generic;

namespace Veldevik.Scripter.TypeScript
{
    /// <summary>
    /// What a script run runs: files, a project, code or an expression.
    /// </summary>
    public interface IScriptSource : IScriptSourceBase, ICloneable, IEquatable<IScriptSource>
    {
        string ProjectName { get; set; }

        ScriptLanguage Language { get; }

        string RootNamespace { get; set; }

        IList<string> SearchPaths { get; }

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

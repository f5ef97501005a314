/*
 * Turns a list of script file paths into IronPython sources and runs them one after another in a
 * single scope. If in-memory code and at least one path are both given, that code is run in place
 * of the file contents and takes the first path as its name. Otherwise each file's text is loaded
 * through the owner's LoadScript.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Scripting.Hosting;

namespace Veldevik.Scripter.IronPython
{
    public class FileRunnableScript : RunnableScript
    {
        private IScriptRun owner;

        public FileRunnableScript(IScriptRun owner, IEnumerable<string> filePaths, string? scriptCode = null)
        {
            this.owner = owner;
            // The paths are copied into an array, so later changes to the caller's sequence have
            // no effect here.
            FilePaths = filePaths.ToArray();
            ScriptCode = scriptCode;
        }

        public string? ScriptCode { get; private set; }

        /// <summary>
        /// This is null when no paths were given, and then GetSources always takes the file-loading
        /// branch.
        /// </summary>
        public string? ScriptFile => FilePaths.FirstOrDefault();

        public IReadOnlyCollection<string> FilePaths { get; private set; }

        public override object? Execute(ScriptEngine engine, ScriptScope scope)
        {
            // All sources share the scope, so a later file sees names that earlier files defined.
            // The sources' return values are discarded.
            foreach (Microsoft.Scripting.Hosting.ScriptSource item in GetSources(engine))
                item.Execute(scope);

            return null;
        }

        public override IEnumerable<Microsoft.Scripting.Hosting.ScriptSource> GetSources(ScriptEngine engine)
        {
            if (!string.IsNullOrEmpty(ScriptCode) && !string.IsNullOrEmpty(ScriptFile))
            {
                return new[] { engine.CreateScriptSourceFromString(ScriptCode, ScriptFile, Microsoft.Scripting.SourceCodeKind.File) };
            }

            // The Select is lazy, so each time the result is enumerated, every file is loaded
            // again through owner.LoadScript.
            return FilePaths.Select(x => engine.CreateScriptSourceFromString(owner.LoadScript(x), x, Microsoft.Scripting.SourceCodeKind.File));
        }
    }
}

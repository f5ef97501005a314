/*
 * Runs script files, or in-memory code labelled with a file name, within one shared scope. When
 * ScriptCode and a first path are both set, only that code is checked or executed, under the first
 * path's name. Otherwise each file is loaded through the engine and handled in list order, so
 * later files see names that earlier ones defined.
 */
using System.Collections.Generic;
using System.Linq;
using Python.Runtime;

namespace Veldevik.Scripter.Python
{
    public class FileRunnableScript : RunnableScript
    {
        public FileRunnableScript(IEnumerable<string> filePaths, string scriptCode = null)
        {
            // The sequence is enumerated once into an array; a null sequence throws here.
            FilePaths = filePaths.ToArray();
            ScriptCode = scriptCode;
        }

        public IReadOnlyCollection<string> FilePaths { get; private set; }

        public string ScriptCode { get; private set; }

        /// <summary>
        /// The first path acts as the main file; this is null when the list is empty.
        /// </summary>
        public string ScriptFile { get { return FilePaths.FirstOrDefault(); } }

        public override IReadOnlyList<ScriptCompilationDiagnostic> CheckErrors(ScriptEngine engine)
        {
            var result = new List<ScriptCompilationDiagnostic>();

            // The other paths are ignored in this branch.
            if (!string.IsNullOrEmpty(ScriptCode) && !string.IsNullOrEmpty(ScriptFile))
                result.AddRange(ScriptErrorChecker.CheckErrors(engine, ScriptCode, ScriptFile, RunFlagType.File));
            else
            {
                foreach (var filePath in FilePaths)
                    result.AddRange(ScriptErrorChecker.CheckErrors(engine, engine.LoadFile(filePath), filePath, RunFlagType.File));
            }

            // Diagnostics from all files are combined in file order.
            return result;
        }

        public override object Execute(ScriptEngine engine, ScriptScope scope)
        {
            if (!string.IsNullOrEmpty(ScriptCode) && !string.IsNullOrEmpty(ScriptFile))
                engine.ExecuteCode(ScriptCode, ScriptFile, scope);
            else
            {
                foreach (var filePath in FilePaths)
                    engine.ExecuteFile(filePath, scope);
            }

            // Results of the executed code are discarded.
            return null;
        }

        public override int RunProcess(ScriptEngine engine, object[] args, bool wait)
        {
            // With no file there is nothing to launch, and 0 is returned as if the process
            // succeeded.
            if (!FilePaths.Any())
                return 0;

            // Only the first (main) path is launched; other files are not passed to the separate
            // process.
            return engine.RunFileInProcess(ScriptFile, args, wait);
        }
    }
}

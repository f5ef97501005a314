using Veldevik.Scripter.Python.License;
using Python.Runtime;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Scripter.Python
{
    /// <summary>
    /// Represents the script file to run.
    /// </summary>
    public class FileRunnableScript : RunnableScript
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileRunnableScript"/> class.
        /// </summary>
        /// <param name="filePaths">The script file paths which represent
        /// the Python script code to run.</param>
        /// <param name="scriptCode">The source code which corresponds to the file only
        /// if the file is in temporary file system.</param>
        public FileRunnableScript(
            IEnumerable<string> filePaths, string scriptCode = null)
        {
            // The sequence is copied once here, so a lazy query is evaluated only at construction
            // and later changes to the source do not reach this script.
            FilePaths = filePaths.ToArray();
            ScriptCode = scriptCode;
        }

        /// <summary>
        /// Gets the script file paths which represent Python script code to run.
        /// </summary>
        /// <value>
        /// The script file paths which represent Python script code to run.
        /// </value>
        public IReadOnlyCollection<string> FilePaths { get; private set; }

        /// <summary>
        /// Gets the script code which corresponds to the file only
        /// if the file is in temporary file system.
        /// </summary>
        /// <value>
        /// The script code which corresponds to the file only
        /// if the file is in temporary file system.
        /// </value>
        public string ScriptCode { get; private set; }

        /// <summary>
        /// Gets the first (main) script file path.
        /// </summary>
        /// <value>
        /// The first (main) script file path.
        /// </value>
        public string ScriptFile => FilePaths.FirstOrDefault();

        /// <inheritdoc />
        public override IReadOnlyList<ScriptCompilationDiagnostic> CheckErrors(
            ScriptEngine engine)
        {
            List<ScriptCompilationDiagnostic> result =
                new List<ScriptCompilationDiagnostic>();

            // Every file is checked in file mode, the same mode used when the file is executed.
            const RunFlagType scriptMode = RunFlagType.File;

            // Code held in memory replaces all files, but it is only used when a main file name
            // exists to report diagnostics against; the other paths are then ignored.
            if (!string.IsNullOrEmpty(ScriptCode)
                && !string.IsNullOrEmpty(ScriptFile))
            {
                result.AddRange(ScriptErrorChecker.CheckErrors(
                    engine, ScriptCode, ScriptFile, scriptMode));
            }
            else
            {
                // Each file is checked on its own, so the diagnostics from all files are combined
                // in file order and one failing file does not stop the rest.
                foreach (string filePath in FilePaths)
                {
                    result.AddRange(ScriptErrorChecker.CheckErrors(
                        engine, engine.LoadFile(filePath),
                        filePath, scriptMode));
                }
            }

            return result;
        }

        /// <inheritdoc />
        public override object Execute(ScriptEngine engine, ScriptScope scope)
        {
            // The same rule as in error checking decides between in-memory code and the files on
            // disk, so checking and execution cover the same source.
            if (!string.IsNullOrEmpty(ScriptCode)
                && !string.IsNullOrEmpty(ScriptFile))
            {
                engine.ExecuteCode(ScriptCode, ScriptFile, scope);
            }
            else
            {
                // All files run in order in one shared scope, so names defined by an earlier file
                // are visible to later ones.
                foreach (string filePath in FilePaths)
                    engine.ExecuteFile(filePath, scope);
            }

            // File execution never yields a value; the result is always null.
            return null;
        }

        /// <inheritdoc />
        public override int RunProcess(ScriptEngine engine, object[] args, bool wait)
        {
            // Only the first (main) path, ScriptFile, is started as the process.
            // An empty list starts nothing and returns 0.
            return FilePaths.Any()
                ? engine.RunFileInProcess(ScriptFile, args, wait)
                : 0;
        }
    }
}

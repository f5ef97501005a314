/*
 * Runs a fixed list of script files in one scope and supplies their text as sources for syntax
 * checking.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace Veldevik.Scripter.IronPython
{
    public class FileRunnableScript : RunnableScript
    {
        public FileRunnableScript(IEnumerable<string> filePaths)
        {
            // The paths are copied into an array at construction, so later changes to the given
            // sequence are not seen.
            this.FilePaths = filePaths.ToArray();
        }

        public IReadOnlyCollection<string> FilePaths { get; private set; }

        public override object Execute(ScriptEngine engine, ScriptScope scope)
        {
            // Files run in order in one shared scope, so a later file sees names defined by
            // earlier ones; the result is always null.
            foreach (var filePath in FilePaths)
            {
                engine.ExecuteFile(filePath, scope);
            }

            return null;
        }

        public override IEnumerable<Microsoft.Scripting.Hosting.ScriptSource> GetSources(ScriptEngine engine)
        {
            // Each file is read when the sequence is enumerated. Its path is passed as the source
            // path, and ScriptErrorChecker puts that path into each diagnostic's FileName.
            return FilePaths.Select(x => engine.CreateScriptSourceFromString(
                File.ReadAllText(x),
                x,
                SourceCodeKind.File));
        }
    }
}

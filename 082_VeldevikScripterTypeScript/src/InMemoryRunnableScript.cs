/*
 * Runnable script that holds its code as a string, together with the source map for that code.
 */
using Veldevik.Scripter.TypeScript.SourceMaps;

namespace Veldevik.Scripter.TypeScript
{
    public class InMemoryRunnableScript : RunnableScript
    {
        public InMemoryRunnableScript(string scriptCode, SourceMap sourceMap)
        {
            ScriptCode = scriptCode;
            SourceMap = sourceMap;
        }

        public string ScriptCode { get; private set; }

        /// <summary>
        /// Virtual, so a derived script can return a different map from the one passed in.
        /// </summary>
        public virtual SourceMap SourceMap { get; private set; }

    }
}

/*
 * Answers scope queries for scripts run under the Python debugger, but only relative file path
 * resolution does real work. It passes the current run's script source, read through the debugger,
 * to ScriptFilePathService. Method-name lookup returns null, Reset does nothing, and the
 * type-related queries throw NotSupportedException.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Scripter.Debugger.Python
{
    internal class ScopeResolutionService : IScopeResolutionService
    {
        private IScriptDebugger debugger;

        public ScopeResolutionService(IScriptDebugger debugger)
        {
            this.debugger = debugger;
        }

        public void Reset()
        {
        }

        public string GetMethodName(
            string fileName,
            Point position,
            IList<string> parameters,
            bool includeParamNames = true,
            bool includeParamTypes = true)
        {
            return null;
        }

        public virtual string GetRelativeFilePath(string fileName)
        {
            // If the debugger or its ScriptRun is null, a null script source is passed on instead
            // of throwing here.
            return ScriptFilePathService.GetRelativeFilePath(debugger?.ScriptRun?.ScriptSource, fileName);
        }

        public string[] GetDirectlyAvailableTypePrefixes(
            string fileName,
            Point position)
        {
            throw new System.NotSupportedException();
        }

        public string GetEnclosingTypeName(string fileName, Point position)
        {
            throw new System.NotSupportedException();
        }

        public string[] GetUsingStaticTypeNames(string fileName)
        {
            throw new System.NotSupportedException();
        }
    }
}

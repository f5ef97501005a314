/*
 * Answers the IDE's scope queries for the Python debugger. Only relative file paths are resolved,
 * against the source of the debugger's current script run; method name lookup yields null, Reset
 * keeps no state, and the type-prefix, enclosing-type and static-type queries throw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Scripter.IDE;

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

        public string GetMethodName(string fileName, Point position, IList<string> parameters, bool includeParamNames = true, bool includeParamTypes = true)
        {
            return null;
        }

        public virtual string GetRelativeFilePath(string fileName)
        {
            // A null debugger or ScriptRun passes a null source instead of throwing.
            return ScriptFilePathService.GetRelativeFilePath(debugger?.ScriptRun?.ScriptSource, fileName);
        }

        public string[] GetDirectlyAvailableTypePrefixes(string fileName, Point position)
        {
            throw new NotSupportedException();
        }

        public string GetEnclosingTypeName(string fileName, Point position)
        {
            throw new NotSupportedException();
        }

        public string[] GetUsingStaticTypeNames(string fileName)
        {
            throw new NotImplementedException();
        }
    }
}

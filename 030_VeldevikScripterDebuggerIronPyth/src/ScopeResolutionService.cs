/*
 * Answers scope queries for the IronPython debugger. The only computed answer is the relative file
 * path, which is resolved against the script source of the debugger's current run. That run is
 * looked up on every call, so the result follows later changes to ScriptRun.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Veldevik.Scripter.Debugger.IronPython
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
            return default;
        }

        public virtual string GetRelativeFilePath(string fileName)
        {
            // The null-conditional chain passes null as the script source, instead of throwing,
            // when there is no debugger or it has no ScriptRun.
            return Scripter.ScriptFilePathService.GetRelativeFilePath(debugger?.ScriptRun?.ScriptSource, fileName);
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

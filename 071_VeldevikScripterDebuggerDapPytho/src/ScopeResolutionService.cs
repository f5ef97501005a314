/*
 * Answers scope questions for the Python debugger, and only file paths are really resolved.
 * GetRelativeFilePath passes the running script's source to ScriptFilePathService. If the debugger
 * or its ScriptRun is null, that source is null. GetMethodName always returns null and Reset does
 * nothing. Any query about types, enclosing types or static usings throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Debugger.Dap.Python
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
            throw new NotSupportedException();
        }
    }
}

/*
 * Connects the C++ run to its host and source types and supplies a scope resolution service that
 * can only resolve relative file paths. CppScriptRun's two factory overrides choose CppScriptHost
 * and CppScriptSource.
 */
namespace Veldevik.Scripter.Debugger.Dap.Cpp.Lldb
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;

    internal class ScopeResolutionService : IScopeResolutionService
    {
        private IScriptDebugger debugger;

        public ScopeResolutionService(IScriptDebugger debugger) => this.debugger = debugger;

        public void Reset() { }

        /// <summary>
        /// Always returns null, so no method name is produced for any position.
        /// </summary>
        public string GetMethodName(
            string fileName,
            Point position,
            IList<string> parameters,
            bool includeParamNames = true,
            bool includeParamTypes = true) => null;

        /// <summary>
        /// The null-conditional chain hands a null source to ScriptFilePathService when the
        /// debugger, its run or the run's source is missing.
        /// </summary>
        public virtual string GetRelativeFilePath(string fileName) =>
            ScriptFilePathService.GetRelativeFilePath(debugger?.ScriptRun?.ScriptSource, fileName);

        /// <summary>
        /// These type-lookup members are not supported for C++ and throw on every call.
        /// </summary>
        public string[] GetDirectlyAvailableTypePrefixes(string fileName, Point position) =>
            throw new NotSupportedException();

        public string GetEnclosingTypeName(string fileName, Point position) =>
            throw new NotSupportedException();

        public string[] GetUsingStaticTypeNames(string fileName) =>
            throw new NotSupportedException();
    }

    public class CppScriptRun : ScriptRun
    {
        public override IScriptHost CreateScriptHost() => new CppScriptHost(this);

        protected override IScriptSource CreateScriptSource() => new CppScriptSource(this);
    }
}

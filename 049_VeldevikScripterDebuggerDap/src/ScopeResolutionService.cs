using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Service to convert between location and scope information.
    /// </summary>
    internal class ScopeResolutionService : IScopeResolutionService
    {
        private IScriptDebugger debugger;

        public ScopeResolutionService(IScriptDebugger debugger)
        {
            this.debugger = debugger;
        }

        /// <summary>
        /// Holds no cached state, so there is nothing to clear.
        /// </summary>
        public void Reset()
        {

        }

        /// <summary>
        /// Gets the fully qualified name of a method at a location.
        /// </summary>
        /// <param name="fileName">The path to the file containing the method.</param>
        /// <param name="position">The position in the file which may be in the method, or close to it.</param>
        /// <param name="parameters">The list of parameter names and preferably their fully qualified type names.</param>
        /// <param name="includeParamNames">Whether or not name of each parameter should be included.</param>
        /// <param name="includeParamTypes">Whether or not type of each parameter should be included.</param>
        /// <returns>The name of the method.</returns>
        public string? GetMethodName(
            string fileName,
            Point position,
            IList<string> parameters,
            bool includeParamNames = true,
            bool includeParamTypes = true)
        {
            // No method name is resolved here; callers always receive null and must handle it.
            return null;
        }

        /// <summary>
        /// Resolves the fully qualified path of a file given any part of a file path.
        /// </summary>
        public virtual string GetRelativeFilePath(string? fileName)
        {
            // A null name yields null rather than reaching the path service.
            if (fileName is null)
            {
                return null;
            }

            // Any missing link in debugger, run or source passes null through as the script
            // source, leaving the path service to resolve without it.
            return ScriptFilePathService.GetRelativeFilePath(debugger?.ScriptRun?.ScriptSource, fileName);
        }

        /// <summary>
        /// Gets the prefixes of the type names which are usable by name without qualification.
        /// </summary>
        /// <param name="fileName">The path to the file.</param>
        /// <param name="position">The position in the file.</param>
        /// <returns>The type name prefixes.</returns>
        public string[] GetDirectlyAvailableTypePrefixes(
            string fileName,
            Point position)
        {
            // Callers asking for type prefixes always get NotSupportedException, so they must not
            // depend on this lookup.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the fully qualified name of the type which encloses a location.
        /// </summary>
        /// <param name="fileName">The file containing the location.</param>
        /// <param name="position">The position within the file.</param>
        /// <returns>The fully qualified name of the enclosing type.</returns>
        public string GetEnclosingTypeName(
            string fileName,
            Point position)
        {
            // Enclosing type lookup always throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the fully qualified name of the types whose static members can be used directly because of 'using static'.
        /// </summary>
        /// <param name="fileName">The file being queried.</param>
        /// <returns>The list of fully qualified type names.</returns>
        public string[] GetUsingStaticTypeNames(string fileName)
        {
            // Always returns an empty array, never null, so callers can enumerate without checks.
            return new string[0];
        }
    }
}

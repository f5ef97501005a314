/*
 * Adapts ScriptHost for the debugger. Compile only checks that the source lists input files, then
 * lets the base class raise events and take its change snapshot. The async paths push the
 * synchronous RunCore and RunFunction onto the thread pool. References are resolved against the
 * source's search paths, framework path and the directory of the project or first script file, and
 * duplicates are dropped by file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.Dap
{
    public partial class DapScriptHost : ScriptHost
    {
        private readonly object syncObject = new Object();

        public DapScriptHost(IScriptRun scriptRun)
            : base(scriptRun)
        {
        }

        private IScriptSource Source => ScriptRun.ScriptSource;

        public override bool Compile()
        {
            // The flag is read through ScriptRun.ScriptHost, the host the run currently holds.
            // Skipping returns true without calling base.Compile, so no ScriptCompiled event fires
            // and no snapshot is taken; Compiled stays false and every Run calls Compile again.
            if (ScriptRun.ScriptHost.SkipSyntaxErrorCheck)
            {
                CompileFailed = false;
                CompilerErrors = Array.Empty<ScriptCompilationDiagnostic>();
                return true;
            }

            // Dropping the snapshot keeps SourceChanged true until base.Compile clones the source
            // again on success.
            Reset();

            // FromScriptCode and FromExpression call Reset, so a source built only from code or an
            // expression has no Files and fails here; base.Compile reports the single diagnostic
            // through ScriptError.
            if (!Source.Files.Any())
            {
                CompilerErrors = new[]
                {
                    new ScriptCompilationDiagnostic
                    {
                        Kind = ScriptCompilationDiagnosticKind.Error,
                        Message = "No input files.",
                    },
                };
                CompileFailed = true;
            }
            else
            {
                CompilerErrors = Array.Empty<ScriptCompilationDiagnostic>();
                CompileFailed = false;
            }

            return base.Compile();
        }

        protected virtual string GenerateExpressionCode(string expression)
        {
            return expression;
        }

        protected virtual IEnumerable<string> GetModulesSearchPaths()
        {
            return Source.ModulesSearchPaths;
        }

        /// <summary>
        /// Creates path resolver to this source.
        /// </summary>
        protected virtual AssemblyReferenceResolver CreateReferenceResolver()
        {
            var scriptSource = ScriptRun.ScriptSource;

            // A project file wins over a script file, and with neither the base directory is
            // empty; e.g. ScriptFile "scripts/a.py" gives the resolver the full path of "scripts".
            var scriptPath =
                scriptSource.HasProject
                ? Path.GetFullPath(scriptSource.ProjectFileName)
                : scriptSource.HasScriptFile
                ? Path.GetFullPath(scriptSource.ScriptFile)
                : string.Empty;

            return new AssemblyReferenceResolver(
                scriptSource.ReferencesSearchPaths,
                scriptSource.FrameworkPath,
                !string.IsNullOrEmpty(scriptPath) ? Path.GetDirectoryName(scriptPath) : string.Empty);
        }

        protected override System.Threading.Tasks.Task<object> RunCoreAsync(System.Threading.CancellationToken cancellationToken)
        {
            // The token only keeps the work from starting if it is already cancelled; it does not
            // interrupt RunCore once it is running.
            return System.Threading.Tasks.Task.Run(() =>
            {
                return this.RunCore();
            },
            cancellationToken);
        }

        protected override System.Threading.Tasks.Task<object> RunFunctionCoreAsync(string functionName, object[] args, System.Threading.CancellationToken cancellationToken)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Goes through the public RunFunction, so a stale source is compiled first and
                    // a failed compile yields null; the finally raises ScriptExecuted whether the
                    // call returns or throws.
                    return this.RunFunction(functionName, args);
                }
                finally
                {
                    OnScriptExecuted();
                }
            },
            cancellationToken);
        }

        private IList<string> ResolveReferencePaths(
            IEnumerable<string> sourceReferences,
            IList<string> unresolvedReferences)
        {
            var resolvedPaths = new List<string>();
            var resolver = this.CreateReferenceResolver();
            var assemblyNames = new HashSet<string>();

            foreach (var path in resolvedPaths.Select(Path.GetFileName))
            {
                assemblyNames.Add(path);
            }

            // A null or empty resolver result counts as unresolved and is added to the caller's
            // list if one was passed. A path whose file name matches an earlier one, ignoring
            // case, is dropped, so "lib\A.dll" followed by "x\a.dll" keeps only the first.
            foreach (var reference in sourceReferences)
            {
                var path = resolver.ResolveReference(reference, string.Empty, true, null);
                if (!string.IsNullOrEmpty(path))
                {
                    if (!assemblyNames.Contains(Path.GetFileName(path)))
                    {
                        if (!resolvedPaths.Any(x =>
                            Path.GetFileName(x).Equals(Path.GetFileName(path), StringComparison.OrdinalIgnoreCase)))
                        {
                            resolvedPaths.Add(path);
                        }
                    }
                }
                else
                {
                    unresolvedReferences?.Add(reference);
                }
            }

            return resolvedPaths.Distinct().ToArray();
        }
    }
}

/*
 * Builds a C++ script with the newest Visual Studio C++ installation that can be found, then runs
 * the resulting executable as a separate process. Compile first locates that installation. It then
 * builds either the project file or the loose source files into ExecutableModulePath. A failure
 * from either step becomes a single error diagnostic. Only a successful build goes on into the
 * base DAP host's Compile; a failed one is reported directly through the error event.
 */
using System.Diagnostics;
using System.IO;
using Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.Compilation;

namespace Veldevik.Scripter.Debugger.Dap.Cpp.Lldb
{
    public class CppScriptHost : DapScriptHost
    {
        public CppScriptHost(IScriptRun scriptRun)
            : base(scriptRun)
        {
        }

        public override bool Compile()
        {
            // Stays null on success. Otherwise it holds the message from the first step that
            // failed, and a missing installation means no build is tried at all.
            string compileErrorMessage = null;

            var result = VisualStudioInstallationLocator.GetLatestVisualCppInstallation();

            if (result.IsFailure)
            {
                compileErrorMessage = result.ErrorMessage;
            }
            else
            {
                var compileResult = CompileWithVisualCpp(result.Value);
                if (compileResult.IsFailure)
                {
                    compileErrorMessage = compileResult.ErrorMessage;
                }
            }

            if (compileErrorMessage != null)
            {
                // A failure carries exactly one diagnostic of kind Error that holds the raw
                // message, with no file or position attached.
                CompilerErrors = new[]
                {
                    new ScriptCompilationDiagnostic
                    {
                        Kind = ScriptCompilationDiagnosticKind.Error,
                        Message = compileErrorMessage,
                    }
                };
                CompileFailed = true;
            }
            else
            {
                CompilerErrors = new ScriptCompilationDiagnostic[0];
                CompileFailed = false;
            }

            // DapScriptHost.Compile clears a failure, so a failed build is reported here as
            // ScriptHost.Compile reports one: the error event, no snapshot.
            if (CompileFailed)
            {
                Reset();
                OnScriptError(new ScriptErrorEventArgs(CompilerErrors));
                return false;
            }

            // Reached only after a successful build, so the base host never handles a failed one.
            return base.Compile();
        }

        protected override string GetDefaultOutputFileName()
        {
            // Without a project, script file script.cpp gives script.exe and no script file gives
            // a.exe. With a project, app.vcxproj gives app.exe.
            if (!ScriptRun.ScriptSource.HasProject)
            {
                return (ScriptRun.ScriptSource.HasScriptFile ?
                    Path.GetFileNameWithoutExtension(ScriptRun.ScriptSource.ScriptFile) : "a") + ".exe";
            }
            else
            {
                return Path.GetFileNameWithoutExtension(ScriptRun.ScriptSource.ProjectFileName) + ".exe";
            }
        }

        protected override int RunProcessCore(IScriptRun scriptRun, string assemblyLocation, object[] args, bool wait)
        {
            using (var process = Process.Start(new ProcessStartInfo
            {
                UseShellExecute = false,
                FileName = assemblyLocation,
                Arguments = args == null ? null : string.Join(" ", args),
            }))
            {
                // Without wait, 0 is returned right after the start instead of the program's exit
                // code.
                if (wait)
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
                else
                {
                    return 0;
                }
            }
        }

        private Veldevik.Common.Result CompileWithVisualCpp(VisualStudioInstallation visualStudioInstallation)
        {
            var scriptSource = ScriptRun.ScriptSource;

            // Project builds compile the project file. Otherwise the collected Files list is
            // compiled, and both write to the same output path.
            if (scriptSource.HasProject)
            {
                return VisualStudioProjectCompiler.Compile(
                    scriptSource.ProjectFileName, ExecutableModulePath, visualStudioInstallation);
            }
            else
            {
                return VisualStudioFilesCompiler.Compile(scriptSource.Files, ExecutableModulePath, visualStudioInstallation);
            }
        }
    }
}

using System.IO;
using Veldevik.Common;
using Veldevik.Scripter.Common;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Provides utility operations for debugger.
    /// </summary>
    public static class DebuggerUtils
    {
        /// <summary>
        /// Gets or sets default folder name where script modules without a file name
        /// (<see cref="ScriptTextModule.FilePath" /> is null) are generated.
        /// The directory is located in system temp folder.
        /// </summary>
        public static string DefaultModuleGeneratedDirectory { get; set; } =
            "Veldevik Scripter Generated Modules";

        /// <summary>
        /// Gets or sets the module generated directory path override. Null means no override.
        /// </summary>
        public static string? ModulesDirectoryPathOverride
        {
            get; set;
        }

        /// <summary>
        /// Ensures the path <see cref="GenModulesDirectoryPath" /> is exists.
        /// </summary>
        public static void CheckModulesDirectoryPath()
        {
            string path = GenModulesDirectoryPath();

            // The directory is also created inside GenModulesDirectoryPath, but only when there is
            // no override, so this check covers an override path.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Generates the modules directory path. <see cref="DefaultModuleGeneratedDirectory" /> will be
        /// added to the system temp folder.
        /// </summary>
        /// <returns>
        /// Generated path.
        /// </returns>
        public static string GenModulesDirectoryPath()
        {
            // An override is returned as given and is not created here; CheckModulesDirectoryPath
            // creates it.
            if(ModulesDirectoryPathOverride is not null)
                return ModulesDirectoryPathOverride;

            // The folder name is added to the temp path, and the directory is created on every
            // call that has no override.
            string path = Path.Combine(PathUtilities.GetTempPath(), DefaultModuleGeneratedDirectory);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Creates the instance of <see cref="IScriptDebuggerBase" />: the debugger this build has,
        /// <see name="Veldevik.Scripter.Debugger.Dap.Python.ScriptDebugger" /> (loaded by assembly name).
        /// </summary>
        /// <param name="useOldDebugger">if set to <c>true</c> legacy debugger will be used
        /// when <see cref="App.IsWindowsOS" /> is true. It is always treated as <c>true</c>
        /// when <see cref="App.IsNetOrCoreApp" /> is false.</param>
        public static IScriptDebuggerBase CreateDebugger(bool useOldDebugger = true)
        {
            // Outside .NET or .NET Core the legacy debugger is always requested, whatever the
            // caller passed.
            if (!App.IsNetOrCoreApp)
                useOldDebugger = true;

            IScriptDebuggerBase? debugger;

            // The legacy debugger is used only on Windows; everywhere else the new one is created
            // even when the legacy one was requested.
            if (App.IsWindowsOS && useOldDebugger)
            {
                debugger = AssemblyUtils.ActivatorCreateInstance<IScriptDebuggerBase>(
                    "Veldevik.Scripter.Debugger.Dap.Python", "Veldevik.Scripter.Debugger.Dap.Python.ScriptDebugger");
                // The flag is set again to match the type actually created, so the log message
                // below reports the right one.
                useOldDebugger = true;
            }
            else
            {
                debugger = AssemblyUtils.ActivatorCreateInstance<IScriptDebuggerBase>(
                    "Veldevik.Scripter.Debugger.Dap.Python", "Veldevik.Scripter.Debugger.Dap.Python.ScriptDebugger");
                useOldDebugger = false;
            }

            // The choice is logged only on Windows, when debug is defined and a debugger is
            // attached.
            if (App.IsWindowsOS && DebugUtils.IsDebugDefinedAndAttached)
            {
                string v = useOldDebugger ? "old" : "new";
                App.LogIf("Using " + v + " debugger", true);
            }

            // Creation failure is logged, not thrown, and null is still returned, so callers must
            // check the result.
            if (debugger is null)
            {
                App.LogError("Debugger instance not found");
            }

            return debugger;
        }
    }
}

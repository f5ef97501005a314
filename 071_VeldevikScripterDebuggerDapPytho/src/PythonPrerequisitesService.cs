/*
 * Checks that a Python installation is usable for debugging and installs the Python modules the
 * debugger needs. Each method builds its own PythonInstaller from the stored path, so calls share
 * no state beyond that path. ScriptDebugger runs CheckPythonInstallation and then
 * CheckRequiredModules, and turns the first failed Result into an InvalidOperationException. The
 * required-module check first fails if pip is missing, then lists every missing module.
 * InstallRequiredModules installs pip and then each required module.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.Dap.Python
{
    public class PythonPrerequisitesService
    {
        private readonly string pythonPath;
        /// <summary>
        /// The modules that CheckRequiredModules tests for and InstallRequiredModules installs;
        /// today only debugpy.
        /// </summary>
        private static readonly string[] RequiredModules = { "debugpy" };

        public PythonPrerequisitesService(string pythonPath)
        {
            this.pythonPath = pythonPath;
        }

        /// <summary>
        /// Fails when the installer reports no Python home for the given path, or when it finds an
        /// embedded distribution; otherwise returns Ok.
        /// </summary>
        public Result CheckPythonInstallation()
        {
            var installer = new Veldevik.Common.Python.Deployment.PythonInstaller { ExistingPythonHome = pythonPath };
            if (installer.ExistingPythonHome == null)
            {
                return Result.Fail("Could not find python executable in PATH environment variable. Please make sure full Python 3 is installed in your system or set CodeEnvironment.PythonPath to custom installation location.");
            }

            if (installer.IsEmbeddedDistribution())
            {
                return Result.Fail("Embedded Python distributions are not supported. Please make sure full Python 3 is installed in your system.");
            }

            return Result.Ok();
        }

        /// <summary>
        /// Checks pip before any module, because the module checks come after it and the message
        /// for a missing pip takes priority.
        /// </summary>
        public Result CheckRequiredModules()
        {
            var installer = new Veldevik.Common.Python.Deployment.PythonInstaller { ExistingPythonHome = pythonPath };
            if (!installer.IsPipInstalled())
            {
                return Result.Fail("pip is not installed.");
            }

            // Collects every missing module rather than stopping at the first, so with debugpy
            // absent the message reads "The following required modules are not installed:
            // debugpy".
            var missingModules = RequiredModules.Where(x => !installer.IsModuleInstalled(x)).ToArray();
            if (missingModules.Any())
            {
                return Result.Fail("The following required modules are not installed: " + string.Join(",", missingModules));
            }

            return Result.Ok();
        }

        /// <summary>
        /// Awaits pip installation first, then installs the modules one at a time in the order
        /// RequiredModules lists them.
        /// </summary>
        public async Task InstallRequiredModules()
        {
            var installer = new Veldevik.Common.Python.Deployment.PythonInstaller { ExistingPythonHome = pythonPath };
            await installer.TryInstallPip();
            foreach (string module in RequiredModules)
            {
                await installer.PipInstallModule(module);
            }
        }
    }
}

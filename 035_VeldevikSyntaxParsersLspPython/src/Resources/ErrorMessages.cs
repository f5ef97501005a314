/*
 * Format strings for the exceptions that PythonServerLocator throws; the numbered placeholders are
 * filled by string.Format where the exceptions are thrown.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Python.Resources
{
    internal static class ErrorMessages
    {
        /// <summary>
        /// {0} receives the deployment mode.
        /// </summary>
        public const string PythonNotFoundInSystemPath =
            "In ServerDeploymentMode.{0} mode, python was not found in PATH directories.";

        public const string PylsNotFound =
            "pyls.exe (Python Language Server) was not found at '{0}'. " +
            "Please make sure it is installed by executing 'pip install python-language-server[all]'.";

        /// <summary>
        /// {0} is the checked directory, {1} the deployment mode and {2} the option property name.
        /// </summary>
        public const string InvalidApplicationDefinedPythonDirectory =
            "python.exe was not found at '{0}'. " +
            "In ServerDeploymentMode.{1} mode, ServerDeploymentOptions.{2} " +
            "must point to a valid python installation.";

        public const string EmbeddedDeploymentNotSupported =
            "Embedded deployment is not supported by PythonParser. " +
            "Please use Veldevik.Syntax.Parsers.Python.Embedded.PythonParserEmbedded instead.";
    }
}

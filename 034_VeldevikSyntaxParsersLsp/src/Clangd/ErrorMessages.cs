/*
 * Exception message texts for the locator. In the first message {0} takes the deployment mode
 * name, and in the second it takes the folder that was searched.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Clangd
{
	internal static class ErrorMessages
	{
		public const string ClangdNotFoundInSystemPath =
			"In ServerDeploymentMode.{0} mode, clangd was not found in PATH directories.";

		public const string ClangdNotFound =
			"clangd.exe was not found at '{0}'.";

		public const string EmbeddedDeploymentNotSupported =
			"Embedded deployment is not supported by CParser. "
			+ "Please use Veldevik.Syntax.Parsers.Clangd.Embedded.CParserEmbedded instead.";
	}
}

/*
 * Keeps the C workspace setup but reports language ID "cpp" to the server.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Clangd
{
	public class CPlusPlusWorkspace : CWorkspace
	{
		protected override string LanguageID => "cpp";

		public CPlusPlusWorkspace()
		{
		}
	}
}

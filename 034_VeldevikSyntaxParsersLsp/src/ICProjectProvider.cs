/*
 * Supplies the current project, which may be null, to the locator and to the compilation-database
 * manager, and both of them check for null.
 */
namespace Veldevik.Syntax.Parsers.Lsp
{
	public interface ICProjectProvider
	{
		CProject Project { get; }
	}
}

/*
 * Gives the LSP document (file name, language client, text) that a parser or a repository works on.
 */
namespace Veldevik.Syntax.Parsers.Lsp
{
    public interface ILspDocumentProvider
    {
        LspDocument? Document { get; }
    }
}

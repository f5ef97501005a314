/*
 * A completion list that reports NeedSort as false, asking for no sorting.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace Veldevik.Syntax.Parsers.Lsp
{
    public class LspListMembers : CodeCompletion.ListMembers
    {
        public override bool NeedSort => false;
    }
}

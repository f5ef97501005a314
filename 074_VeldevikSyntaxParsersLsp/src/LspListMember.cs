/*
 * A completion-list entry that extends ListMember with a settable Selected flag; when an owner is
 * given, it is passed to the base constructor.
 */
using Veldevik.Syntax.CodeCompletion;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace Veldevik.Syntax.Parsers.Lsp
{
    public class LspListMember : ListMember
    {
        public LspListMember()
        {
        }

        public LspListMember(IListMembers owner)
            : base(owner)
        {
        }

        public bool Selected { get; set; }
    }
}

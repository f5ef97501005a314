/*
 * A completion-list entry that extends ListMember with a settable Selected flag and the kind of
 * the completion item it was made from; when an owner is given, it is passed to the base constructor.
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

        public LspListMember(IListMembers owner, CompletionItemKind kind)
            : base(owner)
        {
            Kind = kind;
        }

        /// <summary>
        /// Gets the kind of the completion item this entry was made from.
        /// </summary>
        public CompletionItemKind Kind { get; }

        public bool Selected { get; set; }
    }
}

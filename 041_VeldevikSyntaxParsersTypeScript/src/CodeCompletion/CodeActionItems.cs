using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.TypeScript.CodeCompletion
{
    /// <summary>
    /// A code action offered at a position: its Obj is the ICodeFix or ICodeRefactor; an item
    /// without one (no name) separates fixes from refactors.
    /// </summary>
    public class CodeActionItem : ListMember
    {
    }

    /// <summary>
    /// The code actions (fixes and refactors) offered at a position.
    /// </summary>
    public class CodeActionItems : ListMembers
    {
        public override IListMember CreateListMember()
        {
            return new CodeActionItem { Owner = this };
        }
    }
}

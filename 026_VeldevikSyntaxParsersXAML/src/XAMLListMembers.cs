using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.XAML
{
    /// <summary>
    /// The completion list <see cref="XAMLRepository"/> fills.
    /// </summary>
    public class XAMLListMembers : ListMembers
    {
        public override IListMember CreateListMember()
        {
            return new XAMLListMember(this);
        }
    }

    /// <summary>
    /// An element, attribute, value or template of a <see cref="XAMLListMembers"/> list.
    /// </summary>
    public class XAMLListMember : ListMember
    {
        public XAMLListMember()
        {
        }

        public XAMLListMember(IListMembers owner)
            : base(owner)
        {
        }
    }
}

using Veldevik.Syntax;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Standard C# list members implementation.
    /// </summary>
    public class CsListMembers : NetListMembers
    {
        /// <summary>
        /// Create list member.
        /// </summary>
        /// <returns>New list member instance.</returns>
        public override IListMember CreateListMember() => new CsListMember(this, true);

        /// <summary>
        /// Determines if the data type belongs to build in types.
        /// </summary>
        /// <param name="dataType">Data type.</param>
        /// <returns>true if the data type is buildt in, false otherwise.
        /// </returns>
        protected override bool IsBuiltInType(string dataType)
        {
            // Shares the built-in type list with CsListMember so both highlight the same type
            // names.
            return CsListMember.IsBuiltInType(dataType);
        }
    }
}

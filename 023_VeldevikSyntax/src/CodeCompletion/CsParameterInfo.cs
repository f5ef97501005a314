namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Provides high-level members of code completion with parameters.
    /// </summary>
	public class CsParameterInfo : NetParameterInfo
	{
        /// <summary>
        /// Create list member.
        /// </summary>
        /// <returns>New list member instance.</returns>
        public override IListMember CreateListMember() => new CsListMember(this, false);

        /// <summary>
        /// Determines if the data type belongs to build in types.
        /// </summary>
        /// <param name="dataType">Data type.</param>
        /// <returns>true if the data type is buildt in, false otherwise.
        /// </returns>
        protected override bool IsBuiltInType(string dataType)
        {
            // Parameter hints use the same built-in type list as the completion list.
            return CsListMember.IsBuiltInType(dataType);
        }
    }
}

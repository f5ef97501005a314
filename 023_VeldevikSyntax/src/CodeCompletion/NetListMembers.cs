using System;

namespace Veldevik.Syntax.CodeCompletion
{
	/// <summary>
	/// Represents a list members. Provides prefix for C# types.
	/// </summary>
	public class NetListMembers : ListMembers
	{
		/// <inheritdoc/>
		public override string GetColumnText(int index, int column)
		{
			// Columns 0 to 2 get colour tags when HTML formatting is on. Columns 3 to 5 are always
			// returned as stored.
			switch (column)
			{
				case 0://Qualifier
					return NetListMemberExtensions.GetQualifier(this[index].Qualifier, UseHtmlFormatting);
				case 1://Data type
					return NetListMemberExtensions.GetDataType(this[index].DataType,
						this.IsBuiltInType(this[index].DataType), UseHtmlFormatting);
				// The built-in check here runs on the member name, not on its data type.
				case 2:
					return NetListMemberExtensions.GetQualifiedName(this[index].Name, this[index].MemberType,
						this.IsBuiltInType(this[index].Name), UseHtmlFormatting);
				case 3://Display text
					return this[index].DisplayText;
				case 4://Param text
					return this[index].ParamText;
				case 5://Description
					return this[index].Description;
			}
			// An unknown column index yields an empty string rather than throwing.
			return String.Empty;
		}

		/// <summary>
		/// Returns true if type is built-in type.
		/// </summary>
		protected virtual bool IsBuiltInType(string dataType)
		{
			// Always false here, so nothing gets the reserved-word colour unless a subclass
			// overrides this.
			return false;
		}
	}
}

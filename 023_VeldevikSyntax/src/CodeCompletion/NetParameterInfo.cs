using System;

namespace Veldevik.Syntax.CodeCompletion
{
	/// <summary>
	/// Represents parameter information. Provides prefix for C# types.
	/// </summary>
	public class NetParameterInfo : ParameterInfo
	{
		/// <inheritdoc/>
		public override string GetColumnText(int index, int column)
		{
			// Same column layout as the list-members class: columns 0 to 2 may be coloured, and
			// columns 3 to 5 are returned as stored.
			switch (column)
			{
				case 0://Qualifier
					return NetListMemberExtensions.GetQualifier(this[index].Qualifier, UseHtmlFormatting);
				case 1://Data type
					return NetListMemberExtensions.GetDataType(this[index].DataType, 
						this.IsBuiltInType(this[index].DataType), UseHtmlFormatting);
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
			// An unknown column index yields an empty string.
			return String.Empty;
		}

		/// <summary>
		/// Returns true if type is built-in type.
		/// </summary>
		protected virtual bool IsBuiltInType(string dataType)
		{
			// Always false here, so no name or type is treated as built-in unless a subclass
			// overrides this.
			return false;
		}
	}
}

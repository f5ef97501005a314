using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Syntax;
using Veldevik.Common;

namespace Veldevik.Syntax.CodeCompletion
{
	/// <summary>
	/// Defines extension methods for <see cref="ListMember"/> class.
	/// </summary>
	internal static class NetListMemberExtensions
	{
		/// <summary>
		/// The HTML color tag format with replacement holes for the color and text
		/// </summary>
		public const string HtmlColor = "<font color={0}>{1}</font>";

		/// <summary>
		/// Gets or sets theme colors.
		/// </summary>
		public static Color[] Colors;

		/// <summary>
		/// Converts a name into a colored definition if useFormatting is true.
		/// </summary>
		public static string GetQualifier(string qualifier, bool useFormatting)
		{
			// Null or empty input and disabled formatting both return the input unchanged, so
			// callers get plain text back.
			if (string.IsNullOrEmpty(qualifier) || !useFormatting)
				return qualifier;

			//get the type
			string[] parts = qualifier.Split(')');
			// Only the text after the last ')' is coloured, as a type. For example, "a)b" becomes
			// "a)" plus a coloured "b".
			if (parts.Length > 1)
			{
				string type = parts[parts.Length - 1];
				// A qualifier ending in ')' has nothing after it to colour, so it is returned
				// unchanged.
				if (string.IsNullOrEmpty(type))
					return qualifier;

				return string.Join(")", parts, 0, parts.Length - 1) + ")" +
					string.Format(HtmlColor, ColorHelper.ColorToHtml(GetTypeColor(false)), type);
			}

			// With no ')' present, the whole qualifier takes the reserved-word colour.
			return string.Format(HtmlColor, ColorHelper.ColorToHtml(GetReswordColor()), qualifier);
		}

		/// <summary>
		/// Converts a name into a colored definition if useFormatting is true.
		/// </summary>
		public static string GetDataType(string dataType, bool isBuiltInType, bool useFormatting)
		{
			if (string.IsNullOrEmpty(dataType) || !useFormatting)
				return dataType;

			return string.Format(HtmlColor, ColorHelper.ColorToHtml(GetTypeColor(isBuiltInType)), dataType);
		}

		/// <summary>
		/// Converts a name into a qualified type name using the specified color if useFormatting is true.
		/// </summary>
		public static string GetQualifiedTypeName(string name, bool isBuiltInType, bool useFormatting)
		{
			if (string.IsNullOrEmpty(name) || !useFormatting)
				return name;

			// Built-in type names are coloured whole, without splitting at dots.
			if (isBuiltInType)
				return string.Format(HtmlColor, ColorHelper.ColorToHtml(GetTypeColor(isBuiltInType)), name);

			// Only the last dot-separated segment is coloured. For example,
			// "System.Text.StringBuilder" keeps "System.Text." plain and colours "StringBuilder".
			string[] parts = name.Split('.');
			if (parts.Length > 1)
			{
				return string.Join(".", parts, 0, parts.Length - 1) + "." + string.Format(HtmlColor, ColorHelper.ColorToHtml(GetTypeColor(isBuiltInType)), parts[parts.Length - 1]);
			}

			return string.Format(HtmlColor, ColorHelper.ColorToHtml(GetTypeColor(isBuiltInType)), name);
		}

		/// <summary>
		/// Converts a name into a qualified method name using the specified color if useFormatting is true.
		/// </summary>
		public static string GetQualifiedMethodName(string name, bool useFormatting)
		{
			if (string.IsNullOrEmpty(name) || !useFormatting)
				return name;

			// As with type names, only the segment after the last dot gets the method colour.
			string[] parts = name.Split('.');
			if (parts.Length > 1)
			{
				return string.Join(".", parts, 0, parts.Length - 1) + "." + string.Format(HtmlColor, ColorHelper.ColorToHtml(GetMethodColor()), parts[parts.Length - 1]);
			}

			return string.Format(HtmlColor, ColorHelper.ColorToHtml(GetMethodColor()), name);
		}

		/// <summary>
		/// Converts a name into a qualified name on 'List members' using the specified color if useFormatting is true.
		/// </summary>
		public static string GetQualifiedName(string name, int memberType, bool isBuiltInType, bool useFormatting)
		{
			// A true built-in flag sends any member type down the type path.
			bool isType = isBuiltInType || memberType == CodeCompletionMemberType.Delegate
				|| memberType == CodeCompletionMemberType.Structure || memberType == CodeCompletionMemberType.Enum
				|| memberType == CodeCompletionMemberType.Class || memberType == CodeCompletionMemberType.Interface;

			bool isMethod = memberType == CodeCompletionMemberType.Method || memberType == CodeCompletionMemberType.ExtensionMethod;

			// Member types outside both sets are returned unformatted.
			if (isType)
				return NetListMemberExtensions.GetQualifiedTypeName(name, isBuiltInType, useFormatting);
			else if (isMethod)
				return NetListMemberExtensions.GetQualifiedMethodName(name, useFormatting);
			else
				return name;
		}

		/// <summary>
		/// Converts a name into a colored definition if useFormatting is true.
		/// </summary>
		public static string GetDataType(this ListMember member, string datatType, bool isBuiltInType, bool useFormatting)
		{
			// The member argument is ignored; this only forwards to the static overload.
			return GetDataType(datatType, isBuiltInType, useFormatting);
		}

		/// <summary>
		/// Converts a name into a qualified qualifier using the specified color if useFormatting is true.
		/// </summary>
		public static string GetQualifier(this ListMember member, string qualifier, bool useFormatting)
		{
			return GetQualifier(qualifier, useFormatting);
		}

		/// <summary>
		/// Converts a name into a qualified name on 'List members' using the specified color if useFormatting is true.
		/// </summary>
		public static string GetQualifiedName(this ListMember member, string name, int memberType, bool isBuiltInType, bool useFormatting)
		{
			return NetListMemberExtensions.GetQualifiedName(name, memberType, isBuiltInType, useFormatting);
		}

		/// <summary>
		/// Colors slots: 0 is reserved words, 1 is types, 2 is methods. A missing slot, a null
		/// array or Color.Empty falls back to the SyntaxConsts default.
		/// </summary>
		private static System.Drawing.Color GetReswordColor()
		{
			if (Colors == null || Colors.Length == 0 || Colors[0] == Color.Empty)
				return SyntaxConsts.DefaultReswordForeColor;
			return Colors[0];
		}

		private static System.Drawing.Color GetTypeColor(bool isBuiltInType)
		{
			// Built-in types share the reserved-word colour, so they look like keywords.
			if (isBuiltInType)
				return GetReswordColor();

			if (Colors == null || Colors.Length <= 1 || Colors[1] == Color.Empty)
				return SyntaxConsts.DefaultKnownTypesColor;
			return Colors[1];
		}

		private static System.Drawing.Color GetMethodColor()
		{
			if (Colors == null || Colors.Length <= 2 || Colors[2] == Color.Empty)
				return SyntaxConsts.DefaultMethodForeColor;
			return Colors[2];
		}
	}
}

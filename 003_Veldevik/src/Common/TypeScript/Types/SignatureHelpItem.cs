/*
 * Holds one signature for signature help, with each constructor argument copied into an array, and
 * builds text from those parts. The plain methods join part texts with single spaces, while the
 * overloads taking useFormatting and colors concatenate each part's own formatted string with
 * nothing between. Display text comes from the prefix parts minus any "(" part, the data type from
 * suffix parts of kind keyword, and the description from Documentation.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class SignatureHelpItem
    {
		public SignatureHelpItem(
			IEnumerable<SymbolDisplayPart> prefixDisplayParts, 
			IEnumerable<SymbolDisplayPart> suffixDisplayParts,
			IEnumerable<SymbolDisplayPart> separatorDisplayParts, 
			IEnumerable<SymbolDisplayPart> documentation,
			IEnumerable<SignatureHelpParameter> parameters,
			IEnumerable<JsDocTagInfo> tags,
			bool isVariadic)
		{
			PrefixDisplayParts = prefixDisplayParts.ToArray();
			SuffixDisplayParts = suffixDisplayParts.ToArray();
			SeparatorDisplayParts = separatorDisplayParts.ToArray();
			Documentation = documentation.ToArray();
			Parameters = parameters.ToArray();
			Tags = tags.ToArray();
			IsVariadic = isVariadic;
		}

		public IReadOnlyCollection<SymbolDisplayPart> PrefixDisplayParts { get; }

		public IReadOnlyCollection<SymbolDisplayPart> SuffixDisplayParts { get; }

		public IReadOnlyCollection<SymbolDisplayPart> SeparatorDisplayParts { get; }

		public IReadOnlyCollection<SymbolDisplayPart> Documentation { get; }

		public IReadOnlyCollection<SignatureHelpParameter> Parameters { get; }

		public IReadOnlyCollection<JsDocTagInfo> Tags { get; }

		public bool IsVariadic { get; }

		/// <summary>
		/// Example: prefix parts "foo" and "(" give "foo"; a part with empty text at the start
		/// leaves result empty, so the next part gets no leading space.
		/// </summary>
		public string ToDisplayString()
		{
			var result = string.Empty;

			var parts = GetDisplayParts();

			if (parts != null)
			{
				foreach (var part in parts)
				{
					result = 
						string.IsNullOrEmpty(result) ? 
						part.Text.ToString() : result + " " + part.Text.ToString();
				}
			}

			return result;
		}

		/// <summary>
		/// Separators are left to each part's formatted string, so no space is added here.
		/// </summary>
		public string ToDisplayString(bool useFormatting, Color[] colors)
		{
			var result = string.Empty;

			var parts = GetDisplayParts();

			if (parts != null)
			{
				foreach (var part in parts)
				{
					var partStr = part.ToDisplayString(useFormatting, colors);

					result = string.IsNullOrEmpty(result) ? partStr : result + partStr;
				}
			}

			return result;
		}

		/// <summary>
		/// Parts are matched on the kind's string value rather than a SymbolDisplayPartKinds field;
		/// suffix parts of any other kind, such as punctuation, are dropped.
		/// </summary>
		public string GetDataType()
		{
			var result = string.Empty;

			var parts = GetDataTypeParts();

			if (parts != null)
			{
				foreach (var part in parts)
				{
					result = string.IsNullOrEmpty(result) ?
						part.Text.ToString() : result + " " + part.Text.ToString();
				}
			}

			return result;
		}

		public string GetDataType(bool useFormatting,  Color[] colors)
		{
			var result = string.Empty;

			var parts = GetDataTypeParts();

			if (parts != null)
			{
				foreach (var part in parts)
				{
					var partStr = part.ToDisplayString(useFormatting, colors);

					result = string.IsNullOrEmpty(result) ? partStr : result + partStr;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns an empty string when there are no documentation parts.
		/// </summary>
		public string GetDescription()
		{
			var result = string.Empty;

			if (Documentation != null)
			{
				foreach (var part in Documentation)
				{
					result = string.IsNullOrEmpty(result) ?
						part.Text.ToString() : result + " " + part.Text.ToString();
				}
			}

			return result;
		}

		/// <summary>
		/// Filters lazily, so the result is worked out again on each call.
		/// </summary>
		private IEnumerable<SymbolDisplayPart> GetDisplayParts()
		{
			return PrefixDisplayParts.Where(p => p.Text.ToString() != "(");
		}

		private IEnumerable<SymbolDisplayPart> GetDataTypeParts()
		{
			return SuffixDisplayParts.Where(p => p.Kind.Value == "keyword");
		}
	}
}

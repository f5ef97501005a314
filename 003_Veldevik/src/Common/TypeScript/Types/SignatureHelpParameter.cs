/*
 * Holds one parameter of a signature help item and renders text from its display parts, copying
 * the constructor's sequences into arrays. The name text comes from parts whose kind value is
 * parameterName, the data type from the parts left after stripping the leading name, punctuation
 * and space, and the description from Documentation. As in SignatureHelpItem, the plain methods
 * join texts with spaces and the formatting overloads concatenate each part's own formatted
 * string.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class SignatureHelpParameter
    {
		public SignatureHelpParameter(string name,
			IEnumerable<SymbolDisplayPart> documentation,
			IEnumerable<SymbolDisplayPart> displayParts,
			bool isOptional)
		{
			Name = name;
			Documentation = documentation.ToArray();
			DisplayParts = displayParts.ToArray();
			IsOptional = isOptional;
		}

		/// <summary>
		/// The internal setters let code in the same assembly replace these arrays after
		/// construction.
		/// </summary>
		public IReadOnlyCollection<SymbolDisplayPart> Documentation { get; internal set; }

		public IReadOnlyCollection<SymbolDisplayPart> DisplayParts { get; internal set; }

		public string Name { get; }

		public bool IsOptional { get; }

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
		/// Example: parts x, ?, :, space, string yield "string"; any further type parts are joined
		/// with spaces.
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

		public string GetDataType(bool useFormatting, Color[] colors)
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
		/// Matches on the Value string rather than comparing with
		/// SymbolDisplayPartKinds.ParameterName as GetDataTypeParts does.
		/// </summary>
		private IEnumerable<SymbolDisplayPart> GetDisplayParts()
		{
			return DisplayParts.Where(p => p.Kind.Value == "parameterName");
		}

		/// <summary>
		/// Strips, in order, a leading parameter name, one or two punctuation parts and one space,
		/// but only when the name comes first; otherwise the parts come back unchanged. For x, :,
		/// space, number the second punctuation test sees the space and skips nothing, leaving
		/// number.
		/// </summary>
		private IEnumerable<SymbolDisplayPart> GetDataTypeParts()
		{
			IEnumerable<SymbolDisplayPart> result = DisplayParts;

			if (!result.Any())
			{
				return result;
			}

			if (result.First().Kind == SymbolDisplayPartKinds.ParameterName)
			{
				result = result.Skip(1);

				// A parameter made of its name alone has no further parts to strip.
				if (result.Any() && result.First().Kind == SymbolDisplayPartKinds.Punctuation)
				{
					result = result.Skip(1);

					// An optional parameter has a question mark before the colon.
					if (result.Any() && result.First().Kind == SymbolDisplayPartKinds.Punctuation)
					{
						result = result.Skip(1);
					}

					// The same holds after the punctuation parts.
					if (result.Any() && result.First().Kind == SymbolDisplayPartKinds.Space)
					{
						result = result.Skip(1);
					}
				}
			}

			// Materialized so the chain of Skip calls is not run again by each caller's
			// enumeration.
			return result.ToArray();
		}
	}
}

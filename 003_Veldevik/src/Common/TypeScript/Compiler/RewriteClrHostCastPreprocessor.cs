using System;
using System.Linq;
using System.Text;

namespace Veldevik.Common.TypeScript.Compiler
{
	/// <summary>
	/// Rewrites the clr host casts operator.
	/// </summary>
	/// <seealso cref="Veldevik.Common.TypeScript.Compiler.ITsPreprocessor" />
	/// <seealso cref="System.IDisposable" />
	public class RewriteClrHostCastPreprocessor : ITsPreprocessor, IDisposable
	{
		private TsClrCastParser tsClrCastParser;

		private bool disposedValue = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="RewriteClrHostCastPreprocessor"/> class.
		/// </summary>
		/// <param name="tsClrCastParser">The ts clr cast parser.</param>
		public RewriteClrHostCastPreprocessor(
			TsClrCastParser tsClrCastParser)
		{
			this.tsClrCastParser = tsClrCastParser;
		}

		/// <inheritdoc />
		public bool CanPreprocess(string fileName)
		{
			// Declaration files are skipped; only .ts sources are rewritten. The match is
			// case-sensitive, so ".TS" is not handled.
			return fileName.EndsWith(".ts") && !fileName.EndsWith(".d.ts");
		}

		/// <inheritdoc />
		public string Preprocess(string fileName, string text)
		{
			var casts = tsClrCastParser.FindClrCasts(fileName, text);

			// Rewriting from the last cast back to the first keeps the earlier spans' offsets
			// valid, because each replacement changes the text length only after its own start.
			var castsFromEnd = casts.OrderByDescending(x => x.ObjectSpan.Start).ToArray();

			StringBuilder textNew = new StringBuilder(text);

			foreach (var cast in castsFromEnd)
			{
				RewriteSpan(textNew, cast);
			}

			return textNew.ToString();
		}

		private static void RewriteSpan(StringBuilder text, TsClrCastParser.Cast cast)
		{
			int start = cast.ObjectSpan.Start;
			// The removed range runs from the start of the object to the end of the target type,
			// so it covers the object, the cast syntax between them, and the type.
			int length = (cast.TargetTypeSpan.Start + cast.TargetTypeSpan.Length) - start;

			string objectText = text.ToString().Substring(cast.ObjectSpan.Start, cast.ObjectSpan.Length);
			string targetTypeText = text.ToString().Substring(cast.TargetTypeSpan.Start, cast.TargetTypeSpan.Length);

			string rewrittenArrayCast = TryReplaceArrayCast(objectText, targetTypeText);
			// Example: object "x" with type "Foo" becomes "host.cast(Foo, x)"; type "Array<Foo>"
			// becomes "_ToClrArray(Foo, x)" instead.
			string rewrite = rewrittenArrayCast ?? $"host.cast({targetTypeText}, {objectText})";

			text.Remove(start, length)
				.Insert(start, rewrite);
		}

		private static string TryReplaceArrayCast(string objectText, string targetTypeText)
		{
			if (!targetTypeText.StartsWith("Array<"))
				return null;

			// Only the single closing '>' of Array is stripped, so "Array<List<int>>" gives
			// "List<int>" with the inner generic kept intact.
			string type = targetTypeText.Substring("Array<".Length);
			if (type.EndsWith(">"))
				type = type.Substring(0, type.Length - 1);

			return $"_ToClrArray({type}, {objectText})";
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// The parser belongs to this preprocessor and is released here; the
					// disposedValue flag makes repeated Dispose calls do nothing.
					Utilities.Dispose(ref tsClrCastParser);
				}

				disposedValue = true;
			}
		}
	}
}

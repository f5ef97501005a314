/*
 * Wraps each CLR class inheritance code span that the parser finds in a `_HostClass(...)` call,
 * for .ts and .js files but not .d.ts declarations. Preprocess gets the spans from the injected
 * parser and rewrites them in one StringBuilder, from the last span to the first. The parser is
 * disposed together with this object.
 */
using System;
using System.Linq;
using System.Text;
using Veldevik.Common.TypeScript.Types;

namespace Veldevik.Common.TypeScript.Compiler
{
	/// <summary>
	/// Rewrites the CLR class inheritance preprocessor.
	/// </summary>
	/// <seealso cref="Veldevik.Common.TypeScript.Compiler.ITsPreprocessor" />
	/// <seealso cref="System.IDisposable" />
	public class RewriteClrClassInheritancePreprocessor : ITsPreprocessor, IDisposable
	{
		private TsClrInheritanceParser tsClrInheritanceParser;

		private bool disposedValue = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="RewriteClrClassInheritancePreprocessor"/> class.
		/// </summary>
		/// <param name="tsClrInheritanceParser">The ts clr inheritance parser.</param>
		public RewriteClrClassInheritancePreprocessor(TsClrInheritanceParser tsClrInheritanceParser)
		{
			this.tsClrInheritanceParser = tsClrInheritanceParser;
		}

		/// <inheritdoc />
		public bool CanPreprocess(string fileName)
		{
			return (fileName.EndsWith(".ts") || fileName.EndsWith(".js")) && !fileName.EndsWith(".d.ts");
		}

		/// <inheritdoc />
		public string Preprocess(string fileName, string text)
		{
			var spans = tsClrInheritanceParser.FindClrClassInheritanceCodeSpans(fileName, text);

			// Rewriting the highest start first keeps earlier offsets valid, because each rewrite
			// only changes text at or after its own start.
			var spansFromEnd = spans.OrderByDescending(x => x.Start).ToArray();

			StringBuilder textNew = new StringBuilder(text);

			foreach (var span in spansFromEnd)
			{
				RewriteSpan(textNew, span);
			}

			return textNew.ToString();
		}

		private static void RewriteSpan(StringBuilder text, TextSpan span)
		{
			string spanText = text.ToString().Substring(span.Start, span.Length);

			// For example, a span covering "Base" becomes "_HostClass(Base)", which is 12
			// characters longer.
			string rewrite =$"_HostClass({spanText})";

			text.Remove(span.Start, span.Length)
				.Insert(span.Start, rewrite);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// This guard makes repeated Dispose calls no-ops, so the parser is released only once.
			if (!disposedValue)
			{
				if (disposing)
				{
					Utilities.Dispose(ref tsClrInheritanceParser);
				}

				disposedValue = true;
			}
		}
	}
}

/*
 * Pairs a text span with a separate integer length; both are set once by the constructor.
 */
using System;

namespace Veldevik.Common.TypeScript.Types
{
    public class TextChangeRange
    {
		public TextChangeRange(TextSpan span, int length)
		{
			Span = span;
			Length = length;
		}

        public TextSpan Span { get; }

        public int Length { get; }
    }
}

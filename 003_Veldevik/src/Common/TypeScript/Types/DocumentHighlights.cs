/*
 * Pairs a file name with the spans to highlight in it.
 */
using System.Collections.Generic;

namespace Veldevik.Common.TypeScript.Types
{
    public class DocumentHighlights
    {
        public DocumentHighlights(string fileName, IEnumerable<TextSpan> highlightSpans)
        {
            FileName = fileName;
            // Stored as given, not copied; a lazy sequence is re-run on each enumeration.
            HighlightSpans = highlightSpans;
        }

        public string FileName { get; }

        public IEnumerable<TextSpan> HighlightSpans { get; }
    }
}

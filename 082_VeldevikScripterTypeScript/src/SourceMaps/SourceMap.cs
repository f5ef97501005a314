using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Veldevik.Scripter.TypeScript.SourceMaps
{
    /// <summary>
    /// The source map of one generated JavaScript file: maps its positions to the original
    /// (TypeScript) files and back.
    /// </summary>
    public class SourceMap
    {
        private readonly MappingEntry[] entries;

        public SourceMap(string generatedFileName, SourcemapToolkit.SourcemapParser.SourceMap sourceMap)
        {
            GeneratedFileName = generatedFileName;
            // Segments without an original position map nothing and are dropped.
            entries = (sourceMap?.ParsedMappings ?? new List<SourcemapToolkit.SourcemapParser.MappingEntry>())
                .Where(x => x.OriginalSourcePosition != null)
                .Select(x => new MappingEntry(
                    new SourcePosition(x.GeneratedSourcePosition.ZeroBasedLineNumber, x.GeneratedSourcePosition.ZeroBasedColumnNumber),
                    new SourcePosition(x.OriginalSourcePosition.ZeroBasedLineNumber, x.OriginalSourcePosition.ZeroBasedColumnNumber),
                    x.OriginalName,
                    x.OriginalFileName))
                .OrderBy(x => x.GeneratedSourcePosition.ZeroBasedLineNumber)
                .ThenBy(x => x.GeneratedSourcePosition.ZeroBasedColumnNumber)
                .ToArray();
        }

        /// <summary>
        /// Gets the path of the generated (.js) file.
        /// </summary>
        public string GeneratedFileName { get; }

        /// <summary>
        /// Gives the entry of the generated position: the last segment of its line that starts at or
        /// before the column, else the first segment of the line; null when the line maps nothing.
        /// </summary>
        public MappingEntry GetMappingEntryForGeneratedSourcePosition(SourcePosition generatedSourcePosition)
        {
            var onLine = entries.Where(x => x.GeneratedSourcePosition.ZeroBasedLineNumber == generatedSourcePosition.ZeroBasedLineNumber).ToArray();
            return onLine.LastOrDefault(x => x.GeneratedSourcePosition.ZeroBasedColumnNumber <= generatedSourcePosition.ZeroBasedColumnNumber)
                ?? onLine.FirstOrDefault();
        }

        /// <summary>
        /// Gives the entry of an original position (files compared by name): the first generated
        /// segment of that original line at or after the column, else the line's first segment;
        /// null when the line maps nothing.
        /// </summary>
        public MappingEntry GetMappingEntryForOriginalSourcePosition(string originalFileName, SourcePosition originalSourcePosition)
        {
            string name = Path.GetFileName(originalFileName);
            var onLine = entries
                .Where(x => x.OriginalFileName != null
                    && string.Equals(Path.GetFileName(x.OriginalFileName), name, StringComparison.OrdinalIgnoreCase)
                    && x.OriginalSourcePosition.ZeroBasedLineNumber == originalSourcePosition.ZeroBasedLineNumber)
                .ToArray();
            return onLine.FirstOrDefault(x => x.OriginalSourcePosition.ZeroBasedColumnNumber >= originalSourcePosition.ZeroBasedColumnNumber)
                ?? onLine.FirstOrDefault();
        }
    }
}

/*
 * Stand-in for SourcemapToolkit.SourcemapParser (not served by NuGet): reads a version 3 source map
 * (JSON with Base64 VLQ "mappings") into a SourceMap with one MappingEntry a segment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SourcemapToolkit.SourcemapParser
{
    /// <summary>
    /// A zero-based line and column in a generated or an original file.
    /// </summary>
    public class SourcePosition
    {
        public int ZeroBasedLineNumber { get; set; }

        public int ZeroBasedColumnNumber { get; set; }
    }

    /// <summary>
    /// One segment of the mappings: a generated position and, when it has one, its original position.
    /// </summary>
    public class MappingEntry
    {
        public SourcePosition GeneratedSourcePosition { get; set; }

        public SourcePosition OriginalSourcePosition { get; set; }

        public string OriginalName { get; set; }

        public string OriginalFileName { get; set; }
    }

    /// <summary>
    /// A parsed source map.
    /// </summary>
    public class SourceMap
    {
        [JsonProperty("mappings")]
        public string Mappings { get; set; }

        [JsonProperty("sources")]
        public List<string> Sources { get; set; }

        [JsonProperty("names")]
        public List<string> Names { get; set; }

        /// <summary>
        /// Gets the decoded mappings, ordered by generated position.
        /// </summary>
        [JsonIgnore]
        public List<MappingEntry> ParsedMappings { get; set; }
    }

    public class SourceMapParser
    {
        private const string Base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

        /// <summary>
        /// Reads the JSON of a source map and decodes its mappings; null for an empty stream.
        /// </summary>
        public SourceMap ParseSourceMap(TextReader sourceMapStream)
        {
            if (sourceMapStream == null)
                return null;

            var map = JsonConvert.DeserializeObject<SourceMap>(sourceMapStream.ReadToEnd());
            if (map == null)
                return null;

            map.ParsedMappings = ParseMappings(map.Mappings ?? string.Empty, map.Sources ?? new List<string>(), map.Names ?? new List<string>());
            return map;
        }

        private static List<MappingEntry> ParseMappings(string mappings, List<string> sources, List<string> names)
        {
            var result = new List<MappingEntry>();
            // Source index, original line/column and name index are deltas over the whole map;
            // the generated column starts again at each line.
            int source = 0, originalLine = 0, originalColumn = 0, name = 0;
            string[] lines = mappings.Split(';');
            for (int line = 0; line < lines.Length; line++)
            {
                int generatedColumn = 0;
                foreach (string segment in lines[line].Split(','))
                {
                    if (segment.Length == 0)
                        continue;

                    int[] fields = DecodeSegment(segment);
                    generatedColumn += fields[0];
                    var entry = new MappingEntry
                    {
                        GeneratedSourcePosition = new SourcePosition { ZeroBasedLineNumber = line, ZeroBasedColumnNumber = generatedColumn }
                    };

                    if (fields.Length >= 4)
                    {
                        source += fields[1];
                        originalLine += fields[2];
                        originalColumn += fields[3];
                        entry.OriginalSourcePosition = new SourcePosition { ZeroBasedLineNumber = originalLine, ZeroBasedColumnNumber = originalColumn };
                        entry.OriginalFileName = source < sources.Count ? sources[source] : null;
                        if (fields.Length >= 5)
                        {
                            name += fields[4];
                            entry.OriginalName = name < names.Count ? names[name] : null;
                        }
                    }

                    result.Add(entry);
                }
            }

            return result;
        }

        /// <summary>
        /// Decodes the Base64 VLQ numbers of one segment: 5 bits a digit, bit 6 continues, the
        /// lowest bit of the number is its sign.
        /// </summary>
        private static int[] DecodeSegment(string segment)
        {
            var values = new List<int>();
            int value = 0, shift = 0;
            foreach (char c in segment)
            {
                int digit = Base64Chars.IndexOf(c);
                if (digit < 0)
                    throw new FormatException("Invalid Base64 VLQ character '" + c + "' in source map segment " + segment);

                value += (digit & 31) << shift;
                if ((digit & 32) != 0)
                {
                    shift += 5;
                    continue;
                }

                values.Add((value & 1) != 0 ? -(value >> 1) : value >> 1);
                value = 0;
                shift = 0;
            }

            return values.ToArray();
        }
    }
}

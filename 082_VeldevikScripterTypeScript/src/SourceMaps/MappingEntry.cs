namespace Veldevik.Scripter.TypeScript.SourceMaps
{
    /// <summary>
    /// Pairs a position of the generated file with its position in an original file.
    /// </summary>
    public class MappingEntry
    {
        public MappingEntry(SourcePosition generatedSourcePosition, SourcePosition originalSourcePosition, string originalName, string originalFileName)
        {
            GeneratedSourcePosition = generatedSourcePosition;
            OriginalSourcePosition = originalSourcePosition;
            OriginalName = originalName;
            OriginalFileName = originalFileName;
        }

        public SourcePosition GeneratedSourcePosition { get; }

        public SourcePosition OriginalSourcePosition { get; }

        public string OriginalName { get; }

        public string OriginalFileName { get; }

        /// <summary>
        /// Gives a copy of this entry that names another original file.
        /// </summary>
        public MappingEntry WithOriginalFileName(string originalFileName)
        {
            return new MappingEntry(GeneratedSourcePosition, OriginalSourcePosition, OriginalName, originalFileName);
        }
    }
}

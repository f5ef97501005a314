namespace Veldevik.Scripter.TypeScript.SourceMaps
{
    /// <summary>
    /// A zero-based line and column in a generated (.js) or an original (.ts) file.
    /// </summary>
    public class SourcePosition
    {
        public SourcePosition(int zeroBasedLineNumber, int zeroBasedColumnNumber)
        {
            ZeroBasedLineNumber = zeroBasedLineNumber;
            ZeroBasedColumnNumber = zeroBasedColumnNumber;
        }

        public int ZeroBasedLineNumber { get; }

        public int ZeroBasedColumnNumber { get; }
    }
}

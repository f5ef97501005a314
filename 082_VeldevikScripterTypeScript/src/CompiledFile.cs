/*
 * Links one script input path to the path of its output and to the source map for that output.
 */
using Veldevik.Scripter.TypeScript.SourceMaps;

namespace Veldevik.Scripter.TypeScript
{
    public class CompiledFile
    {
        public CompiledFile(
            string inputFilePath,
            string outputFilePath,
            SourceMap sourceMap)
        {
            this.InputFilePath = inputFilePath;
            this.OutputFilePath = outputFilePath;
            this.SourceMap = sourceMap;
        }

        /// <summary>
        /// Private setters: in the code shown, all three properties are set only in the
        /// constructor.
        /// </summary>
        public string InputFilePath { get; private set; }

        public string OutputFilePath { get; private set; }

        public SourceMap SourceMap { get; private set; }
    }
}

/*
 * Holds, immutably, a source file path together with the paths of the JavaScript file and source
 * map that compiling it produces.
 */
namespace Veldevik.Scripter.TypeScript
{
    class TargetFileInfo
    {
        public TargetFileInfo(string inputFilePath, string outputFilePath, string sourceMapPath)
        {
            InputFilePath = inputFilePath;
            OutputFilePath = outputFilePath;
            SourceMapPath = sourceMapPath;
        }

        public string InputFilePath { get; }

        public string OutputFilePath { get; }

        public string SourceMapPath { get; }
    }
}

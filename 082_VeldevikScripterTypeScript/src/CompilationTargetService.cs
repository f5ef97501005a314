/*
 * Decides whether earlier compiler output in a directory can be reused, and maps each source file
 * to its expected .js and .js.map paths. The support code is checked by comparing its text with
 * the input file on disk. Every other source is checked by comparing its write time with the write
 * times of its outputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Veldevik.Scripter.TypeScript
{
    class CompilationTargetService : ICompilationTargetService
    {
        /// <summary>
        /// Succeeds only if the support code's input, output and map all exist and its text
        /// matches, and every source is older than both of its outputs. The support code target
        /// comes first in the returned array, which stays null on false.
        /// </summary>
        public bool AreFilesUpToDate(string outputDirectoryPath, string systemSupportCodeText, string systemSupportCodeOutputFileName, string[] sourceFilePaths, out TargetFileInfo[] upToDateTargets)
        {
            upToDateTargets = null;

            var fileInfo = GetTargetFileInfo(systemSupportCodeOutputFileName, outputDirectoryPath);

            if (!File.Exists(fileInfo.InputFilePath)
                || !File.Exists(fileInfo.OutputFilePath)
                || !File.Exists(fileInfo.SourceMapPath)
                || systemSupportCodeText != File.ReadAllText(fileInfo.InputFilePath))
            {
                return false;
            }

            var upToDateCompiledFiles = new List<TargetFileInfo>();
            upToDateCompiledFiles.Add(fileInfo);

            foreach (var filePath in sourceFilePaths)
            {
                var targets = GetTargetFileInfo(filePath, outputDirectoryPath);

                if (IsFileUpToDate(filePath, new[] { targets.OutputFilePath, targets.SourceMapPath }))
                {
                    upToDateCompiledFiles.Add(targets);
                }
                else
                {
                    // The first stale source ends the check, so later sources are not examined.
                    return false;
                }
            }

            upToDateTargets = upToDateCompiledFiles.ToArray();
            return true;
        }

        public TargetFileInfo GetTargetFileInfo(string sourceFilePath, string outputDirectoryPath)
        {
            string sourceFileName = Path.GetFileName(sourceFilePath);
            // Only the file name is kept, so C:\src\main.ts with output directory out gives
            // out\main.js and out\main.js.map, and two sources sharing a file name map to the same
            // outputs.
            string outputJsFilePath = Path.Combine(outputDirectoryPath, Path.ChangeExtension(sourceFileName, "js"));
            string outputMapFilePath = Path.Combine(outputDirectoryPath, Path.ChangeExtension(sourceFileName, "js.map"));
            return new TargetFileInfo(sourceFilePath, outputJsFilePath, outputMapFilePath);
        }

        private static bool IsFileUpToDate(string sourceFilePath, string[] outputFilePaths)
        {
            // Despite the name, this tracks the earliest write time of all the outputs.
            DateTime youngestOutputWriteTime = DateTime.MaxValue;
            foreach (var outputFilePath in outputFilePaths)
            {
                var fileInfo = new FileInfo(outputFilePath);
                if (!fileInfo.Exists)
                    return false;
                var writeTime = fileInfo.LastWriteTime;
                if (writeTime < youngestOutputWriteTime)
                {
                    youngestOutputWriteTime = writeTime;
                }
            }

            var sourceFileInfo = new FileInfo(sourceFilePath);
            if (!sourceFileInfo.Exists)
                throw new Exception();

            // The source must be written strictly earlier than the oldest output; equal times
            // count as stale, a missing output gives false earlier, and a missing source throws.
            return sourceFileInfo.LastWriteTime < youngestOutputWriteTime;
        }
    }
}

namespace Veldevik.Scripter.TypeScript
{
    /// <summary>
    /// Maps source files to their compiled outputs and tells whether earlier outputs can be reused.
    /// </summary>
    interface ICompilationTargetService
    {
        bool AreFilesUpToDate(string outputDirectoryPath, string systemSupportCodeText, string systemSupportCodeOutputFileName, string[] sourceFilePaths, out TargetFileInfo[] upToDateTargets);

        TargetFileInfo GetTargetFileInfo(string sourceFilePath, string outputDirectoryPath);
    }
}

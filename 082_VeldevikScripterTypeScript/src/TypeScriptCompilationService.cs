/*
 * Compiles a script source (an expression, inline code, a project or script files) into JavaScript
 * files with source maps in an output directory. Compile writes the system support code and any
 * generated source into that directory and puts the support code path first in the file list. It
 * then either returns an up-to-date result built from existing outputs or compiles each file in
 * order. Each file is type-checked against the whole file list before it is emitted, and errors at
 * either stage stop the run. One TsCompiler is created on first use and reused until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Veldevik.Common;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Compiler;
using Veldevik.Common.TypeScript.HostObjects;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Scripter;
using Veldevik.Scripter.TypeScript.SourceMaps;

using CompilationDiagnostic = Veldevik.Scripter.ScriptCompilationDiagnostic;
using CompilationDiagnosticKind = Veldevik.Scripter.ScriptCompilationDiagnosticKind;
using Diagnostic = Veldevik.Common.TypeScript.Types.Diagnostic;
using DiagnosticCategory = Veldevik.Common.TypeScript.Types.DiagnosticCategory;
using HostItemsConfiguration = Veldevik.Common.TypeScript.HostObjects.HostItemsConfiguration;

namespace Veldevik.Scripter.TypeScript
{
    class TypeScriptCompilationService : IDisposable
    {
        private readonly ITypeDefinitionsLocator typeDefinitionsLocator;
        private readonly IScriptFileLoader fileLoader;

        // TsCompiler has JavaScript code so it has some state that must not be shared by compilations...
        private TsCompiler compiler;
        /// <summary>
        /// Supplies the path mapping and freshness checks that both the up-to-date path and
        /// CompileFile rely on.
        /// </summary>
        private ICompilationTargetService compilationTargetService = new CompilationTargetService();

        public TypeScriptCompilationService(ITypeDefinitionsLocator typeDefinitionsLocator, IScriptFileLoader fileLoader)
        {
            this.typeDefinitionsLocator = typeDefinitionsLocator;
            this.fileLoader = fileLoader;
        }

        /// <summary>
        /// Outcome of a compile; Failure carries no script, and UpToDate carries an empty
        /// diagnostic list.
        /// </summary>
        public class Result
        {
            private Result(ResultValue value, FileRunnableScript script, IEnumerable<CompilationDiagnostic> diagnostics)
            {
                Value = value;
                Script = script;
                Diagnostics = diagnostics;
            }

            /// <summary>
            /// True for Success and UpToDate, the two outcomes that carry a script.
            /// </summary>
            public bool IsSuccessOrUpToDate
            {
                get { return Value == ResultValue.Success || Value == ResultValue.UpToDate; }
            }

            public ResultValue Value { get; private set; }

            public FileRunnableScript Script { get; private set; }

            public IEnumerable<CompilationDiagnostic> Diagnostics { get; private set; }

            public static Result Success(FileRunnableScript script, IEnumerable<CompilationDiagnostic> diagnostics)
            {
                return new Result(ResultValue.Success, script, diagnostics);
            }

            public static Result UpToDate(FileRunnableScript script)
            {
                return new Result(ResultValue.UpToDate, script, new CompilationDiagnostic[] { });
            }

            public static Result Failure(IEnumerable<CompilationDiagnostic> diagnostics)
            {
                return new Result(ResultValue.Failure, null, diagnostics);
            }

            public enum ResultValue
            {
                Success,
                UpToDate,
                Failure
            }
        }

        /// <summary>
        /// Creates the output directory when it is missing, then collects paths with the support
        /// code always first, an order the up-to-date check depends on. The first matching source
        /// kind wins, in the order expression, script code, project, script file. Passing
        /// skipUpToDateCheck as true forces a full compile.
        /// </summary>
        public Result Compile(IScriptSource source, HostItemsConfiguration hostItemsConfiguration, SystemSupportCode systemSupportCode, string outputDirectoryPath, bool skipUpToDateCheck)
        {
            if (!Directory.Exists(outputDirectoryPath))
            {
                Directory.CreateDirectory(outputDirectoryPath);
            }

            var files = new List<string>();

            files.Add(PrepareFromSystemSupportCode(systemSupportCode, outputDirectoryPath));

            if (source.HasExpression)
            {
                files.Add(PrepareFromExpression(source, outputDirectoryPath));
            }
            else if (source.HasScriptCode)
            {
                files.Add(PrepareFromScriptCode(source, outputDirectoryPath));
            }
            else if (source.HasProject)
            {
                files.AddRange(PrepareFromScriptFiles(source, outputDirectoryPath));
            }
            else if (source.HasScriptFile)
            {
                // More than one file goes through the multi-file path, while a single file is
                // taken from ScriptFile.
                if (source.Files.Count > 1)
                    files.AddRange(PrepareFromScriptFiles(source, outputDirectoryPath));
                else
                    files.Add(PrepareFromScriptFile(source, outputDirectoryPath));
            }
            else
            {
                throw new InvalidOperationException("Script source has no script defined.");
            }

            Result upToDateResult;
            // files.First() is the support code path and the remaining entries are the sources.
            if (!skipUpToDateCheck && AreFilesUpToDate(systemSupportCode.Code, files.First(), files.Skip(1).ToArray(), outputDirectoryPath, out upToDateResult))
                return upToDateResult;

            return CompileFiles(files, hostItemsConfiguration, outputDirectoryPath);
        }

        public void Dispose()
        {
            Utilities.Dispose(ref compiler);
        }

        /// <summary>
        /// The support code is written on every call, even when the outputs later turn out to be
        /// current.
        /// </summary>
        private static string PrepareFromSystemSupportCode(SystemSupportCode systemSupportCode, string outputDirectoryPath)
        {
            var path = Path.Combine(outputDirectoryPath, systemSupportCode.DocumentName);
            File.WriteAllText(path, systemSupportCode.Code);
            return path;
        }

        private static string PrepareFromScriptCode(IScriptSource source, string outputDirectoryPath)
        {
            string fileName = source.ScriptFile;
            // Only the file name part of ScriptFile is kept; with no ScriptFile the code is
            // written to ScriptCode.ts.
            fileName = !string.IsNullOrEmpty(fileName) ? Path.GetFileName(fileName) : "ScriptCode.ts";
            string path = Path.Combine(outputDirectoryPath, fileName);
            File.WriteAllText(path, source.ScriptCode);
            return path;
        }

        private static string PrepareFromExpression(IScriptSource source, string outputDirectoryPath)
        {
            var path = Path.Combine(outputDirectoryPath, "ScriptExpression.ts");
            // Wraps the expression in a function after a reference line to clr.d.ts, so the
            // expression 1 + 2 becomes function Evaluate() { return 1 + 2; }.
            string content = "///<reference path=\"clr.d.ts\" />\n" +
                             "function Evaluate() { return " + source.Expression + "; }";
            File.WriteAllText(path, content);
            return path;
        }

        private static string PrepareFromScriptFile(IScriptSource source, string outputDirectoryPath)
        {
            // Existing script files are compiled where they are, without being copied to the
            // output directory.
            return source.ScriptFile;
        }

        private static IEnumerable<string> PrepareFromScriptFiles(IScriptSource source, string outputDirectoryPath)
        {
            return source.Files;
        }

        private static SourceMap LoadSourceMap(string jsFilePath, string mapFilePath)
        {
            SourceMap result = null;
            // A null map path gives a null source map rather than an error.
            if (mapFilePath != null)
            {
                using (var mapFileReader = new StreamReader(mapFilePath))
                {
                    var sourceMap = new SourcemapToolkit.SourcemapParser.SourceMapParser().ParseSourceMap(mapFileReader);
                    result = new SourceMap(jsFilePath, sourceMap);
                }
            }
            return result;
        }

        private static CompilationDiagnosticKind MakeKind(DiagnosticCategory category)
        {
            // Any category outside Error, Warning and Message throws.
            switch (category)
            {
                case DiagnosticCategory.Error: return CompilationDiagnosticKind.Error;
                case DiagnosticCategory.Warning: return CompilationDiagnosticKind.Warning;
                case DiagnosticCategory.Message: return CompilationDiagnosticKind.Message;
                default: throw new Exception();
            }
        }

        private static CompilationDiagnostic MakeScriptDiagnostic(Diagnostic d)
        {
            return new CompilationDiagnostic
            {
                Code = d.Code.ToString(),
                Kind = MakeKind(d.Category),
                Message = d.Message,
                Line = d.LineIndex.GetValueOrDefault() + 1,
                Column = d.ColumnIndex.GetValueOrDefault() + 1,
                FileName = d.FilePath == null ? null : d.FilePath.Replace('/', '\\')
            };
        }

        private static CompiledFile CreateCompiledFile(TargetFileInfo target)
        {
            var sourceMap = LoadSourceMap(target.OutputFilePath, target.SourceMapPath);
            return new CompiledFile(target.InputFilePath, target.OutputFilePath, sourceMap);
        }

        private bool AreFilesUpToDate(string systemSupportCodeText, string systemSupportCodeOutputFileName, string[] sourceFilePaths, string outputDirectoryPath, out Result upToDateResult)
        {
            upToDateResult = null;

            TargetFileInfo[] upToDateTargets;
            if (!compilationTargetService.AreFilesUpToDate(outputDirectoryPath, systemSupportCodeText, systemSupportCodeOutputFileName, sourceFilePaths, out upToDateTargets))
                return false;

            // Builds the compiled files from the reused targets, loading each source map from its
            // map path.
            var compiledFiles = upToDateTargets.Select(CreateCompiledFile);
            upToDateResult = Result.UpToDate(new FileRunnableScript(compiledFiles));
            return true;
        }

        // Compiles the files one by one, stopping at the first failure; diagnostics are deduplicated
        private Result CompileFiles(IEnumerable<string> files, HostItemsConfiguration hostItemsConfiguration, string outputDirectoryPath)
        {
            // Diagnostics accumulate across files, and the grouping below keeps the first of any
            // that share message, file name and line.
            var diagnostics = new List<ScriptCompilationDiagnostic>();
            var compiledFiles = new List<CompiledFile>();
            var distinctDiagnostics = new Func<IEnumerable<ScriptCompilationDiagnostic>, IEnumerable<ScriptCompilationDiagnostic>>(input =>
                input
                .GroupBy(x => x.Message + x.FileName + x.Line)
                .Select(x => x.First()));
            var filesArray = files.ToArray();
            // Files are compiled in list order, starting with the support code.
            foreach (var file in files)
            {
                var result = CompileFile(file, filesArray, hostItemsConfiguration, outputDirectoryPath);
                if (result.IsSuccessOrUpToDate)
                {
                    diagnostics.AddRange(result.Diagnostics);
                    // Each per-file result holds exactly one compiled file, which Single relies
                    // on.
                    compiledFiles.Add(result.Script.Files.Single());
                }
                else
                {
                    diagnostics.AddRange(result.Diagnostics);
                    return Result.Failure(distinctDiagnostics(diagnostics));
                }
            }
            return Result.Success(new FileRunnableScript(compiledFiles), distinctDiagnostics(diagnostics));
        }

        private Result CompileFile(
            string sourceFilePath,
            string[] allFilesPaths,
            HostItemsConfiguration hostItemsConfiguration,
            string outputDirectoryPath)
        {
            // The compilation target path is the directory of the output file, which is the output
            // directory itself.
            var targetFile = compilationTargetService.GetTargetFileInfo(sourceFilePath, outputDirectoryPath);
            string compilationTargetPath = Path.GetDirectoryName(targetFile.OutputFilePath);
            // Created lazily with the host items of the first call and reused for later files and
            // later compiles.
            if (compiler == null)
                compiler = new TsCompiler(typeDefinitionsLocator, hostItemsConfiguration, fileLoader);

            // Type checking covers every file in the list on each call, not just the file being
            // compiled.
            var checkErrors = compiler.CheckErrors(allFilesPaths, compilationTargetPath);
            var checkDiagnostics = TsCompilationDiagnosticsService.ProcessTypeCheckErrors(checkErrors).ToArray();
            var diagnostics = checkDiagnostics.Select(MakeScriptDiagnostic);
            // Only errors stop the compile here; warnings and messages pass through and are
            // returned with the final result.
            if (checkDiagnostics.Any(x => x.Category == DiagnosticCategory.Error))
                return Result.Failure(diagnostics);

            // The diagnostics from emitting are returned together with the type-check
            // diagnostics; an emit error also stops the process.
            checkDiagnostics = compiler.Compile(sourceFilePath, compilationTargetPath);
            diagnostics = diagnostics.Concat(checkDiagnostics.Select(MakeScriptDiagnostic)).ToArray();
            if (checkDiagnostics.Any(x => x.Category == DiagnosticCategory.Error))
                return Result.Failure(diagnostics);

            // Success yields one compiled file whose source map is loaded from the map path for
            // this source.
            return Result.Success(new FileRunnableScript(new[] { CreateCompiledFile(targetFile) }), diagnostics);
        }
    }
}

/*
 * Checks Python syntax without running anything. Each source from a RunnableScript is parsed with
 * a fresh IronPython engine, and Result, an ErrorSink, collects the parser's messages as
 * diagnostics. Result converts spans to zero-based lines and columns, skips ignored messages, and
 * reports failure when at least one error was recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IronPython.Compiler;
using IronPython.Runtime;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting.Hosting.Providers;
using Microsoft.Scripting.Runtime;

namespace Veldevik.Scripter.IronPython
{
    internal static class ScriptErrorChecker
    {
        public static Result CheckErrors(RunnableScript script)
        {
            var result = new Result();

            // The fresh engine has default settings and none of the host's search paths or
            // references, which parsing alone does not need.
            ScriptEngine pythonEngine = global::IronPython.Hosting.Python.CreateEngine();
            // Parsing a FileRunnableScript makes GetSources load each file through the owner.
            IEnumerable<Microsoft.Scripting.Hosting.ScriptSource> sources = script.GetSources(pythonEngine);

            foreach (Microsoft.Scripting.Hosting.ScriptSource source in sources)
            {
                SourceUnit sourceUnit = HostingHelpers.GetSourceUnit(source);
                // Passing result as the error sink routes every parser message to Result.Add.
                var compilerContext = new CompilerContext(sourceUnit, new PythonCompilerOptions(), result);

                Parser parser = Parser.CreateParser(compilerContext, new PythonOptions());
                parser.ParseFile(false);
            }

            return result;
        }

        public class Result : ErrorSink
        {
            private readonly List<ScriptCompilationDiagnostic> diagnostics = new List<ScriptCompilationDiagnostic>();

            public IReadOnlyCollection<ScriptCompilationDiagnostic> Diagnostics => diagnostics;

            public bool IsFailure => diagnostics.Any(x => x.Kind == ScriptCompilationDiagnosticKind.Error);

            public override void Add(SourceUnit source, string message, SourceSpan span, int errorCode, Severity severity) =>
                Add(message, source.Path, null, null, span, errorCode, severity);

            public override void Add(string message, string? path, string? code, string? line, SourceSpan span, int errorCode, Severity severity)
            {
                // Ignore-level messages are dropped before they can reach GetKind.
                if (severity == Severity.Ignore)
                    return;

                diagnostics.Add(new ScriptCompilationDiagnostic
                {
                    Code = errorCode.ToString(),
                    FileName = path,
                    Column = span.Start.Column - 1,
                    Line = span.Start.Line - 1,
                    Kind = GetKind(severity),
                    Message = message,
                });
            }

            private ScriptCompilationDiagnosticKind GetKind(Severity severity)
            {
                switch (severity)
                {
                    case Severity.Warning:
                        return ScriptCompilationDiagnosticKind.Warning;

                    case Severity.Error:
                    case Severity.FatalError:
                        return ScriptCompilationDiagnosticKind.Error;

                    default:
                        // Any other severity throws InvalidOperationException out of the parse,
                        // which ends CheckErrors.
                        throw new InvalidOperationException();
                }
            }
        }
    }
}

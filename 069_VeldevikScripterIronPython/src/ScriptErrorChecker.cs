/*
 * Parses each source of a runnable script without running it and gathers its syntax diagnostics.
 * CheckErrors creates its own Python engine and turns every script source into a source unit. It
 * hands a parser a compiler context whose error sink is a Result, so each problem the parser finds
 * flows into Result.Add. Result stores the problems as zero-based diagnostics and reports failure
 * when any of them has Error kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IronPython;
using IronPython.Compiler;
using IronPython.Hosting;

using Microsoft.Scripting;
using Microsoft.Scripting.Hosting.Providers;
using Microsoft.Scripting.Runtime;

namespace Veldevik.Scripter.IronPython
{
    internal static class ScriptErrorChecker
    {
        public static Result CheckErrors(RunnableScript script)
        {
            var result = new Result();
            // A separate engine is created just for parsing, so checking never touches the host's
            // own engine, search paths or trace callback.
            var engine = Python.CreateEngine();
            var scriptSources = script.GetSources(engine);
            foreach (var scriptSource in scriptSources)
            {
                var sourceCodeUnit = HostingHelpers.GetSourceUnit(scriptSource);
                var compilerContext =
                    new CompilerContext(sourceCodeUnit, new PythonCompilerOptions(), result);
                var parser = Parser.CreateParser(compilerContext, new PythonOptions());
                // The parse tree is discarded; only what the parser reports to the sink in the
                // compiler context ends up in the result.
                parser.ParseFile(false);
            }

            return result;
        }

        public class Result : ErrorSink
        {
            private readonly List<ScriptCompilationDiagnostic> diagnostics = new List<ScriptCompilationDiagnostic>();

            public IReadOnlyCollection<ScriptCompilationDiagnostic> Diagnostics => diagnostics;

            /// <summary>
            /// Warnings alone do not make the check fail, but one Error or FatalError does, since
            /// both map to Error kind.
            /// </summary>
            public bool IsFailure => diagnostics.Any(x => x.Kind == ScriptCompilationDiagnosticKind.Error);

            public override void Add(SourceUnit source, string message, SourceSpan span, int errorCode, Severity severity)
            {
                Add(message, source.Path, null, null, span, errorCode, severity);
            }

            public override void Add(
                string message,
                string path,
                string code,
                string line,
                SourceSpan span,
                int errorCode,
                Severity severity)
            {
                if (severity == Severity.Ignore)
                    return;
                diagnostics.Add(new ScriptCompilationDiagnostic
                {
                    Code = errorCode.ToString(),
                    FileName = path,
                    Column = span.Start.Column - 1,
                    Line = span.Start.Line - 1,
                    Kind = GetKind(severity),
                    Message = message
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
                    // Ignore never reaches this switch, because Add returns early for it.
                    default: throw new InvalidOperationException();
                }
            }
        }
    }
}

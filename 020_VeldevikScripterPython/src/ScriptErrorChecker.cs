/*
 * Compiles a script only to find syntax errors. It returns an empty array when compilation
 * succeeds, or a one-item error array built from the raised Python exception's value.
 */
namespace Veldevik.Scripter.Python
{
    using System.Collections.Generic;

    using global::Python.Runtime;

    internal static class ScriptErrorChecker
    {
        public static IReadOnlyList<ScriptCompilationDiagnostic> CheckErrors(
            ScriptEngine engine,
            string script,
            string fileName,
            RunFlagType mode)
        {
            try
            {
                engine.Compile(script, fileName, mode);
            }
            catch (PythonException e)
            {
                dynamic? syntaxError = e.Value;
                string? errorFileName = syntaxError.filename?.ToString();
                var diagnostics = new ScriptCompilationDiagnostic[1];
                // UserData is true only when Python reported a non-empty file name.
                diagnostics[0] = new ScriptCompilationDiagnostic()
                {
                    Kind = ScriptCompilationDiagnosticKind.Error,
                    Line = (int)(syntaxError.lineno - 1),
                    Column = (int)(syntaxError.offset - 1),
                    Message = syntaxError.msg,
                    Code = syntaxError.text,
                    FileName = errorFileName,
                    UserData = !string.IsNullOrEmpty(errorFileName),
                };

                return diagnostics;
            }

            return new ScriptCompilationDiagnostic[0];
        }
    }
}

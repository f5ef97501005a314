/*
 * Compiles script code through the engine only to find syntax errors, turning a Python compile
 * failure into one error diagnostic and a successful compile into an empty list.
 */
using System.Collections.Generic;
using Python.Runtime;

#nullable enable

namespace Veldevik.Scripter.Python
{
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
                dynamic value = e.Value;
                var filename = value.filename;
                var filenameString = filename?.ToString();

                var result = new ScriptCompilationDiagnostic[]
                {
                    new ScriptCompilationDiagnostic
                    {
                        Kind = ScriptCompilationDiagnosticKind.Error,
                        Line = value.lineno - 1,
                        Column = value.offset - 1,
                        Message = value.msg,
                        Code = value.text,
                        FileName = filenameString,
                    },
                };

                return result;
            }

            return new ScriptCompilationDiagnostic[0];
        }
    }
}

/*
 * Requests code fixes for a range and error code from the script-side parser and turns the
 * returned arrays into CodeFixAction objects through nested converter delegates, so each fix
 * carries its per-file text changes and its commands. An exception raised inside the try gives
 * null instead of a sequence.
 */
using System;
using System.Collections.Generic;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;
using System.Drawing;

namespace Veldevik.Common.TypeScript.Compiler
{
    public partial class V8Parser : IDisposable
    {
        public IEnumerable<CodeFixAction> GetCodeFixesAtPosition(
            string fileName, Point start, Point end, int errorCode)
        {
            // Fetched before the try, so a failure here reaches the caller instead of producing
            // null.
            var formatOptionsPromise = parser.getDefaultFormatCodeOptions();

            try
            {
                // Each Point is passed as Y then X, so Y is the line and X the column.
                var promise = parser.getCodeFixesAtPosition(
                    fileName, start.Y, start.X, end.Y, end.X, errorCode, formatOptionsPromise);

                Func<dynamic, CodeActionCommand> commandFunc = x =>
                {
                    // Nothing is read from the command object, so every command becomes a default
                    // instance.
                    return new CodeActionCommand();
                };

                Func<dynamic, TextChange> textChangeFunc = x =>
                {
                    return new TextChange(
                        ParserProxyHelpers.GetTextSpan(x.span),
                        x.newText);
                };

                Func<dynamic, FileTextChanges> changesFunc = x =>
                {
                    return new FileTextChanges(
                        x.fileName,
                        ParserProxyHelpers.JsArrayToEnumerable(x.textChanges, textChangeFunc));
                };

                Func<dynamic, CodeFixAction> codeFixFunc = x =>
                {
                    return new CodeFixAction(
                        x.description,
                        ParserProxyHelpers.JsArrayToEnumerable(x.changes, changesFunc),
                        ParserProxyHelpers.JsArrayToEnumerable(x.commands, commandFunc),
                        x.fixId);
                };

                return ParserProxyHelpers.JsArrayToEnumerable(promise, codeFixFunc);
            }
            catch
            {
                // Callers must check for null as well as for an empty result.
                return null;
            }
        }
    }
}

/*
 * Forwards breakpoint and refactor queries to the script-side parser object in ClearScript V8 and
 * converts its dynamic results into TextSpan and refactor-info objects. Points are passed as line
 * (Y) then column (X), and any script exception yields null.
 */
using System;
using System.Collections.Generic;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;

namespace Veldevik.Common.TypeScript.Compiler
{
    public partial class V8Parser : IDisposable
    {
        public TextSpan GetBreakpointStatementAtPosition(string fileName, System.Drawing.Point pos)
        {
            try
            {
                dynamic span = parser.getBreakpointStatementAtPosition(
                    fileName, pos.Y, pos.X);
                // When there is no breakpoint statement at the position, the script returns
                // undefined rather than null, so the check uses the ClearScript Undefined type.
                if (span is Undefined)
                    return null;
                return new TextSpan(span.start, span.length);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public IEnumerable<ApplicableRefactorInfo> GetApplicableRefactors(
            string fileName, System.Drawing.Point startPos, System.Drawing.Point endPos)
        {
            try
            {
                dynamic refactors = parser.getApplicableRefactors(
                    fileName, startPos.Y, startPos.X, endPos.Y, endPos.X);
                Func<dynamic, RefactorActionInfo> actionsFunc = x =>
                {
                    return new RefactorActionInfo(x.name, x.description);
                };
                Func<dynamic, ApplicableRefactorInfo> refactorsFunc =
                    x => new ApplicableRefactorInfo(x.name, x.description,
                    (x.inlineable != null && !(x.inlineable is Undefined)) ? x.inlineable : false,
                    ParserProxyHelpers.JsArrayToEnumerable(x.actions, actionsFunc));
                // Each refactor's actions array is converted by actionsFunc through the same
                // helper.
                return ParserProxyHelpers.JsArrayToEnumerable(refactors, refactorsFunc);
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}

/*
 * Defines a cancellation exception that marks a terminated script, plus constant messages for
 * failed expression evaluation while running or before debugging has started.
 */
using System;

namespace Veldevik.Scripter.Debugger.Dap.Cpp.Lldb
{
    public class ScriptTerminatedException : OperationCanceledException
    {
        public ScriptTerminatedException()
        {
        }
    }

    public class ErrorMessages
    {
        public const string UnableToEvaluteExpressionWhileRunning =
            "Unable to evaluate expression while running.";

        public const string UnableToEvaluteExpressionWhenNotStarted =
            "Unable to evaluate expression: debugging not started.";
    }
}

/*
 * Runs debugger expression evaluations on the debugger's command thread and hands the results back
 * to async callers. Each request is wrapped in a callback passed to ScriptDebugger.ExecuteCommand,
 * which refuses to run unless the debuggee is at a break, stores the result or exception, and
 * signals an AutoResetEvent. The awaiting side polls that event every 10 ms and gives up after 100
 * checks, about one second. Exception evaluation and value assignment throw NotSupportedException,
 * and code completion returns null.
 */
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.Python.ExpressionEvaluation
{
    internal class ExpressionEvaluator : IExpressionEvaluator
    {
        private readonly ScriptDebugger debugger;
        /// <summary>
        /// Resolved afresh inside each queued command rather than once at construction.
        /// </summary>
        private readonly Func<ExpressionEvaluationService>
           expressionEvaluationService;

        public ExpressionEvaluator(
        ScriptDebugger debugger,
            Func<ExpressionEvaluationService> expressionEvaluationService)
        {
            this.debugger = debugger;
            this.expressionEvaluationService = expressionEvaluationService;
        }

        public Task<Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluationResult> EvaluateCurrentExceptionAsync(
        System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            throw new NotSupportedException();
        }

        public Task<Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluationResult> SetExpressionValueAsync(
        string leftSideExpression, string rightSideExpression,
        System.Threading.CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public async Task<Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluationResult> EvaluateExpressionAsync(
        string expression,
        System.Threading.CancellationToken cancellationToken =
            default(System.Threading.CancellationToken))
        {
            // Service errors other than cancellation become an error result inside the command;
            // the outer catch then turns cancellation, the not-at-break error and the timeout into
            // error results too, so this method does not throw them.
            try
            {
                return await DispatchEvaluation(
                    () =>
                    {
                        try
                        {
                            return expressionEvaluationService().EvaluateExpression(expression, cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            return new Veldevik.Scripter.Debugger.ExpressionEvaluation.ErrorEvaluationResult(
                                expression, null, ex.Message);
                        }
                    });
            }
            catch (Exception exception)
            {
                return new Veldevik.Scripter.Debugger.ExpressionEvaluation.ErrorEvaluationResult(expression, null,
                    exception.Message);
            }
        }

        public async Task<IEnumerable<Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluationResult>>
           EvaluateChildrenAsync(string expression,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Unlike EvaluateExpressionAsync, no catch is applied here, so the not-at-break error,
            // a timeout or a service exception propagates to the caller.
            return await DispatchEvaluation(
                    () => expressionEvaluationService().EvaluateChildren(expression,
                        cancellationToken));
        }

        public async Task<T> DispatchEvaluation<T>(Func<T> func)
        {
            var result = default(T);
            var evaluationCompleteEvent = new System.Threading.AutoResetEvent(false);

            Exception exception = null;
            // The callback writes result and exception, which this method reads only after the
            // event is seen or the polling gives up.
            debugger.ExecuteCommand(
                () =>
                {
                    try
                    {
                        if (debugger.State != DebuggerState.Break)
                        {
                            throw new global::System.Exception(
                                "Cannot evaluate expression when debuggee is running.");
                        }

                        result = func();
                        evaluationCompleteEvent.Set();
                        // Called only after a successful evaluation and after the event is set, so
                        // the awaiting caller can resume while the debugger returns to waiting for
                        // commands.
                        debugger.WaitForCommand();
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        evaluationCompleteEvent.Set();
                    }
                });

            // Poll on AutoResetEvent. Ensures timeout in order to prevent hanging
            const int maxAttempts = 100;
            int attempts = 0;
            // WaitOne(0) never blocks; attempts reaches 100 after 99 delays of 10 ms, roughly 990
            // ms before the timeout.
            while (!evaluationCompleteEvent.WaitOne(0))
            {
                attempts++;
                if (attempts >= maxAttempts)
                    break;
                await Task.Delay(10);
            }

            // A captured exception takes precedence over the timeout when both apply.
            if (exception != null)
                throw exception;
            if (attempts >= maxAttempts)
                throw new Exception("Expression evaluation timed out.");

            return result;
        }

        public ICodeCompletionService GetCodeCompletionService(ExecutionPosition position,
            KeyConfiguration keyConfiguration = null)
        {
            // No code completion is offered; callers receive null.
            return null;
        }
    }
}

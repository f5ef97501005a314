/*
 * Evaluates debugger expressions for IronPython scripts by running the evaluation service as a
 * command on the debugger, and only while the debuggee is stopped at a break. The async caller
 * does not block: it polls an event set by that command and gets back the result, the command's
 * exception, or a timeout error. The service is obtained from a factory inside each command, so it
 * is resolved when the evaluation runs. Current-exception evaluation and value assignment throw
 * NotSupportedException, and no code-completion service is offered.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.IronPython.ExpressionEvaluation
{
    internal class ExpressionEvaluator : IExpressionEvaluator
    {
        private readonly ScriptDebugger debugger;
        private readonly Func<ExpressionEvaluationService> expressionEvaluationService;

        public ExpressionEvaluator(ScriptDebugger debugger, Func<ExpressionEvaluationService> expressionEvaluationService)
        {
            this.debugger = debugger;
            this.expressionEvaluationService = expressionEvaluationService;
        }

        /// <inheritdoc />
        public Task<EvaluationResult> EvaluateCurrentExceptionAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<EvaluationResult> SetExpressionValueAsync(string leftSideExpression, string rightSideExpression, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public async Task<EvaluationResult> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default)
        {
            try
            {
                // The inner catch turns evaluation errors into an ErrorEvaluationResult while
                // letting cancellation through; the outer catch does the same for failures raised
                // by DispatchEvaluation itself, such as the not-at-break check or a timeout.
                return await DispatchEvaluation(() =>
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
                        return new ErrorEvaluationResult(expression, null, ex.Message);
                    }
                });
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                return new ErrorEvaluationResult(expression, null, e.Message);
            }
        }

        /// <inheritdoc />
        public async Task<IEnumerable<EvaluationResult>> EvaluateChildrenAsync(string expression, CancellationToken cancellationToken = default)
        {
            // Unlike EvaluateExpressionAsync, errors and timeouts here reach the caller as
            // exceptions.
            return await DispatchEvaluation(() => expressionEvaluationService().EvaluateChildren(expression, cancellationToken));
        }

        /// <summary>
        /// Queues func on the debugger, then checks the event every 10 ms; the loop breaks when
        /// attempts reaches 100, after 99 delays, so the wait is about one second. If the event is
        /// seen after 5 delays, attempts is 5 and the stored result is returned.
        /// </summary>
        public async Task<T> DispatchEvaluation<T>(Func<T> func)
        {
            T result = default(T);

            AutoResetEvent evaluationCompleteEvent = new AutoResetEvent(false);
            Exception exception = null;
            bool resultStored = false;
            debugger.ExecuteCommand(() =>
            {
                try
                {
                    // Evaluating requires the debuggee to be at a break; otherwise this exception
                    // is recorded and rethrown to the caller.
                    if (debugger.State != DebuggerState.Break)
                    {
                        throw new Exception("Cannot evaluate expression when debuggee is running.");
                    }

                    result = func();
                    resultStored = true;
                    // The event is set before debugger.WaitForCommand is called, so the caller can
                    // take the result without waiting on that call.
                    evaluationCompleteEvent.Set();
                    debugger.WaitForCommand();
                }
                catch (Exception e)
                {
                    exception = e;
                    // If an exception occurs after the result was stored, the event is already set
                    // and is not signalled again.
                    if (!resultStored)
                        evaluationCompleteEvent.Set();
                }
            });

            int attempts = 0;
            while (!evaluationCompleteEvent.WaitOne(0))
            {
                attempts++;
                if (attempts >= 100)
                {
                    break;
                }
                await Task.Delay(10);
            }

            // After a timeout the command may still set the event, so it is only disposed here
            // when the command has finished with it.
            if (attempts < 100)
                evaluationCompleteEvent.Dispose();

            // A recorded exception is checked before the timeout, so an error seen in time wins
            // over the timeout message.
            if (exception != null)
            {
                throw exception;
            }

            if (attempts >= 100)
            {
                throw new Exception("Expression evaluation timed out.");
            }

            return result;
        }

        /// <inheritdoc />
        public ICodeCompletionService GetCodeCompletionService(ExecutionPosition position, KeyConfiguration keyConfiguration = null)
        {
            // Returns null: this evaluator offers no code completion.
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.Dap.ExpressionEvaluation
{
    /// <summary>
    /// Proxy object responsible for evaluating expressions in language engine debugger.
    /// </summary>
    internal class ExpressionEvaluator : IExpressionEvaluator
    {

        /// <summary>
        /// The default debugger.
        /// </summary>
        private readonly ScriptDebugger debugger;

        /// <summary>
        /// Expression evaluation service.
        /// </summary>
        private readonly Func<ExpressionEvaluationService> expressionEvaluationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionEvaluator"/> class.
        /// </summary>
        /// <param name="debugger">The debugger.</param>
        public ExpressionEvaluator(ScriptDebugger debugger, Func<ExpressionEvaluationService> expressionEvaluationService)
        {
            // Only the delegate is stored here; the service is not obtained in the constructor.
            this.debugger = debugger;
            this.expressionEvaluationService = expressionEvaluationService;
        }

        public Task<EvaluationResult> EvaluateCurrentExceptionAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // All evaluation is forwarded to the debugger. This class holds no evaluation state of
            // its own.
            return debugger.EvaluateCurrentExceptionAsync(cancellationToken);
        }

        public Task<EvaluationResult> SetExpressionValueAsync(
            string leftSideExpression,
            string rightSideExpression,
            CancellationToken cancellationToken)
        {
            // Assigning values is not supported, so callers always get NotSupportedException.
            throw new NotSupportedException();
        }

        public Task<EvaluationResult> EvaluateExpressionAsync(
            string expression,
            CancellationToken cancellationToken = default)
        {
            return debugger.EvaluateExpressionAsync(expression, cancellationToken);
        }

        public Task<IEnumerable<EvaluationResult>> EvaluateChildrenAsync(
            string expression,
            CancellationToken cancellationToken = default)
        {
            return debugger.EvaluateChildrenAsync(expression, cancellationToken);
        }

        public async Task<T> DispatchEvaluation<T>(Func<T> func)
        {
            T result = default(T);
            AutoResetEvent evaluationCompleteEvent = new AutoResetEvent(false);
            Exception exception = null;

            try
            {
                result = func();
            }
            catch (Exception e)
            {
                exception = e;
            }
            finally
            {
                evaluationCompleteEvent.Set();
            }

            while (!evaluationCompleteEvent.WaitOne(0))
            {
                await Task.Delay(10);
            }

            if (exception != null)
            {
                throw exception;
            }

            return result;
        }

        /// <summary>
        /// Gets the code completion service. Code completion is not supported, so no service is returned.
        /// </summary>
        /// <param name="position">
        /// The position of the debugger.
        /// </param>
        /// <param name="keyConfiguration">
        /// The keybinding configuration.
        /// </param>
        /// <returns>
        /// Always <c>null</c>.
        /// </returns>
        public ICodeCompletionService GetCodeCompletionService(
            ExecutionPosition position,
            KeyConfiguration keyConfiguration = null)
        {
            return null;
        }

    }
}

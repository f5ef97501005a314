/*
 * Answers evaluation requests by passing each expression and cancellation token straight to the
 * script debugger. The calls cast that debugger to ScriptDebugger, so it must be one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class ExpressionEvaluator : IExpressionEvaluator
    {
        /// <summary>
        /// Stored as the interface, but each forwarding call needs the concrete ScriptDebugger.
        /// </summary>
        private readonly IScriptDebugger debugger;
        private readonly Func<ExpressionEvaluationService> expressionEvaluationService;

        public ExpressionEvaluator(IScriptDebugger debugger, Func<ExpressionEvaluationService> expressionEvaluationService)
        {
            this.debugger = debugger;
            this.expressionEvaluationService = expressionEvaluationService;
        }

        public Task<EvaluationResult> EvaluateCurrentExceptionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The current exception is read by evaluating the "$exception" name through the same
            // path as any watch expression.
            return EvaluateExpressionAsync("$exception", cancellationToken);
        }

        public Task<EvaluationResult> SetExpressionValueAsync(string leftSideExpression, string rightSideExpression, CancellationToken cancellationToken)
        {
            return null;
        }

        public Task<EvaluationResult> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The cast throws InvalidCastException when the constructor was given another
            // IScriptDebugger implementation.
            return ((ScriptDebugger)this.debugger).EvaluateExpressionAsync(expression, cancellationToken);
        }

        public Task<IEnumerable<EvaluationResult>> EvaluateChildrenAsync(string expression, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Child expansion goes through the same cast, so the same precondition holds.
            return ((ScriptDebugger)this.debugger).EvaluateChildrenAsync(expression, cancellationToken);
        }

        public ICodeCompletionService GetCodeCompletionService(ExecutionPosition position, KeyConfiguration? keyConfiguration = null)
        {
            return null;
        }
    }
}

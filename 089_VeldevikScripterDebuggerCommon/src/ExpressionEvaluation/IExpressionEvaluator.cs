using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.ExpressionEvaluation
{
    /// <summary>
    /// Evaluates expressions in the paused debuggee (watches, locals, data tips, evaluate dialog).
    /// </summary>
    public interface IExpressionEvaluator
    {
        Task<EvaluationResult> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default);

        Task<IEnumerable<EvaluationResult>> EvaluateChildrenAsync(string expression, CancellationToken cancellationToken = default);

        Task<EvaluationResult> EvaluateCurrentExceptionAsync(CancellationToken cancellationToken = default);

        Task<EvaluationResult> SetExpressionValueAsync(string leftSideExpression, string rightSideExpression, CancellationToken cancellationToken = default);

        ICodeCompletionService GetCodeCompletionService(ExecutionPosition position, KeyConfiguration keyConfiguration = null);
    }
}

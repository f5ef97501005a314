/*
 * Runs watch evaluations on the debugger's command thread while the script is paused and hands the
 * results back to async callers. DispatchEvaluation queues the work with ExecuteCommand. It then
 * polls an event every 10 ms until the command has stored a result or an exception, and rethrows
 * any exception on the caller's side. The evaluation service is obtained from its delegate inside
 * the command on each call.
 */
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Veldevik.Scripter.Debugger.IronPython.ExpressionEvaluation
{
	partial class ExpressionEvaluator : IExpressionEvaluator
	{
		readonly ScriptDebugger debugger;
		readonly Func<ExpressionEvaluationService> expressionEvaluationService;

		public ExpressionEvaluator(ScriptDebugger debugger, Func<ExpressionEvaluationService> expressionEvaluationService)
		{
			this.debugger = debugger;
			this.expressionEvaluationService = expressionEvaluationService;
		}

		public async Task<EvaluationResult> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default)
		{
			var result = await DispatchEvaluation(() =>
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
					// Any failure other than cancellation becomes an error result for the watch
					// row instead of an exception.
					return new ErrorEvaluationResult(expression, null, ex.Message);
				}
			});

			return result;
		}

		public async Task<System.Collections.Generic.IEnumerable<EvaluationResult>> EvaluateChildrenAsync(string expression, CancellationToken cancellationToken = default)
		{
			return await DispatchEvaluation(() => expressionEvaluationService().EvaluateChildren(expression, EvaluationOptions.Default, cancellationToken));
		}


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
					if (debugger.State != DebuggerState.Break)
					{
						// This is caught below and rethrown to the caller, so evaluating while the
						// script runs fails at once.
						throw new Exception("Cannot evaluate expression when debuggee is running.");
					}

					result = func();
					resultStored = true;
					// The event is set before WaitForCommand, so the caller resumes as soon as the
					// result is stored, not when the command returns.
					evaluationCompleteEvent.Set();
					debugger.WaitForCommand();
				}
				catch (Exception e)
				{
					exception = e;
					if (!resultStored)
						evaluationCompleteEvent.Set();
				}
			});


			while (!evaluationCompleteEvent.WaitOne(0))
			{
				await Task.Delay(10);
			}
			evaluationCompleteEvent.Dispose();

			if (exception != null)
			{
				throw exception;
			}

			return result;
		}

		public ICodeCompletionService GetCodeCompletionService(ExecutionPosition position, KeyConfiguration keyConfiguration = null) => null;

		// The next two are taken from 027's copy of this class.
		public Task<EvaluationResult> EvaluateCurrentExceptionAsync(CancellationToken cancellationToken = default)
		{
			throw new NotSupportedException();
		}

		public Task<EvaluationResult> SetExpressionValueAsync(string leftSideExpression, string rightSideExpression, CancellationToken cancellationToken)
		{
			throw new NotSupportedException();
		}
	}
}

namespace Veldevik.Scripter.Debugger.Dap
{
    using OmniSharp.Extensions.DebugAdapter.Protocol.Models;
    using Veldevik.Scripter.Debugger.ExpressionEvaluation;

    public abstract partial class ScriptDebugger
    {
        /// <summary>
        /// Turns a child variable into an evaluation result under the given expression; a variable
        /// with children is remembered under it, so EvaluateChildrenAsync can expand it in turn.
        /// </summary>
        private EvaluationResult FormatVariable(string expression, Variable variable)
        {
            if (variable.VariablesReference > 0)
                lock (variableReferences)
                {
                    variableReferences[expression] = variable.VariablesReference;
                }

            return new ValueEvaluationResult(
                expression: expression,
                variable.Name,
                GetEvaluatedMemberMetadata(variable.Type, variable.PresentationHint),
                variable.Value,
                hasChildren: variable.VariablesReference > 0);
        }
    }
}

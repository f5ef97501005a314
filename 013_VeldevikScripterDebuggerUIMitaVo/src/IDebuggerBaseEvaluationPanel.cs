using System.Collections.Generic;
using System.Threading.Tasks;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public interface IDebuggerBaseEvaluationPanel
    {
        IScriptDebuggerBase Debugger { get; set; }

        Task EvaluateVariables(IEnumerable<string> variableNames);

        Task CancelEvaluationAsync();
    }
}

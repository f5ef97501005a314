using System.Threading.Tasks;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public interface IDebuggerWatchesPanel : IDebuggerBaseEvaluationPanel
    {
        Task AddWatch(string expression, bool checkIfExists, bool selectAdded);

        Task AddWatch(string expression);

        Task EvaluateWatchExpressions();
    }
}

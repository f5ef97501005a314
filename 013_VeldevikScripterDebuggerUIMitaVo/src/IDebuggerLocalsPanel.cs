using System;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public interface IDebuggerLocalsPanel : IDebuggerBaseEvaluationPanel
    {
        event EventHandler<AddToWatchClickEventArgs> AddToWatchClick;
    }
}

using System;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public interface IDebuggerFindResultsPanel
    {
        event EventHandler<FindResultClickEventArgs> FindResultClick;

        void AddFindResults(IRangeList references, bool preserveExisting = false);
    }
}

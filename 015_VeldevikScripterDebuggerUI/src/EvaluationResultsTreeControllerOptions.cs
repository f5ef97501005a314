using System;

namespace Veldevik.Scripter.Debugger.UI
{
    [Flags]
    public enum EvaluationResultsTreeControllerOptions
    {
        None = 0,

        /// <summary>
        /// Nodes expanded before the evaluation are evaluated and expanded again.
        /// </summary>
        PreserveExpandedNodes = 1,
    }
}

using System;

namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// The debugger commands a menu or toolbar offers.
    /// </summary>
    [Flags]
    public enum AllowedDebuggerCommands
    {
        None = 0,
        Start = 1 << 0,
        StartWithoutDebug = 1 << 1,
        Stop = 1 << 2,
        Compile = 1 << 3,
        Break = 1 << 4,
        StepInto = 1 << 5,
        StepOver = 1 << 6,
        StepOut = 1 << 7,
        EvaluateExpression = 1 << 8,
        RunToCursor = 1 << 9,
        All = Start | StartWithoutDebug | Stop | Compile | Break | StepInto | StepOver | StepOut | EvaluateExpression | RunToCursor,
    }
}

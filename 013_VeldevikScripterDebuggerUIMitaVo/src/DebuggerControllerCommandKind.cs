namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// The command a <see cref="DebuggerController"/> runs, reported by its BeforeCommand and
    /// AfterCommand events.
    /// </summary>
    public enum DebuggerControllerCommandKind
    {
        Start,
        StartWithoutDebug,
        Compile,
        Stop,
        Break,
        StepInto,
        StepOver,
        StepOut,
        EvalExpression,
    }
}

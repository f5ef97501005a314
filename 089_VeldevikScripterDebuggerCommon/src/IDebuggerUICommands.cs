namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// The commands of the debug menu and toolbar. Each returns true when it handled the
    /// command; a menu gives its CommandsListener the first chance and falls back to the
    /// default commands when the listener returns false.
    /// </summary>
    public interface IDebuggerUICommands
    {
        bool PreStartup();

        bool Compile();

        bool Start();

        bool StartWithoutDebug();

        bool Stop();

        bool Break();

        bool Continue();

        bool StepInto();

        bool StepOver();

        bool StepOut();

        bool RunToCursor();

        bool EvaluateExpression();

        bool EvaluateCurrentException();
    }
}


namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// The call stack of the paused debuggee.
    /// </summary>
    public class StackFramesRetrievalResult
    {
        public StackFrame[] Frames { get; set; } = new StackFrame[0];
    }

    /// <summary>
    /// The names of the variables in scope of the active frame.
    /// </summary>
    public class VariablesRetrievalResult
    {
        public string[] VariableNames { get; set; } = new string[0];
    }

    /// <summary>
    /// The threads of the paused debuggee.
    /// </summary>
    public class ThreadsRetrievalResult
    {
        public ThreadInfo[] Threads { get; set; } = new ThreadInfo[0];
    }
}

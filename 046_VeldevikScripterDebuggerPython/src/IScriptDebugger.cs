using Veldevik.Scripter.Python;

namespace Veldevik.Scripter.Debugger.Python
{
    /// <summary>
    /// The Python script debugger: the script run it debugs and the breakpoint hooks its
    /// breakpoint list calls.
    /// </summary>
    public interface IScriptDebugger : IScriptDebuggerBase
    {
        /// <summary>
        /// Gets the Python script run being debugged.
        /// </summary>
        new IScriptRun ScriptRun { get; }

        void AddBreakpoint(string filePath, int lineNumber);

        void RemoveBreakpoint(string filePath, int lineNumber);

        void EnableBreakpoint(string filePath, int lineNumber, bool enable);
    }
}

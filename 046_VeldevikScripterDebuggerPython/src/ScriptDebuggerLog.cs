/*
 * Accepts log messages and discards them, since Log has no body.
 */
namespace Veldevik.Scripter.Debugger.Python
{
    internal class ScriptDebuggerLog
    {
        public void Log(string message)
        {

        }
    }
}

/*
 * Log accepts messages but its empty body discards them.
 */
using Veldevik.Common;
using Veldevik.Scripter;

namespace Veldevik.Scripter.Debugger.Python
{
    internal class ScriptDebuggerLog
    {
        public void Log(string message)
        {
        }
    }
}

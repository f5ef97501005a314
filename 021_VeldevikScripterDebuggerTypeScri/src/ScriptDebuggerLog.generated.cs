/*
 * Provides a logger whose Log method discards every message it receives.
 */
using Veldevik.Scripter;

// #GeneratedCode# #ScriptDebugger#
namespace Veldevik.Scripter.Debugger.TypeScript
{
    internal class ScriptDebuggerLog
    {
        public void Log(string message)
        {
        }
    }
}

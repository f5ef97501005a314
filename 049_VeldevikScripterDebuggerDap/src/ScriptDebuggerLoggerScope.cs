/*
 * Gives BeginScope a disposable that ignores its state and does nothing on dispose, so scopes
 * never change the output.
 */
using System;

namespace Veldevik.Scripter.Debugger.Dap
{
    internal class ScriptDebuggerLoggerScope : IDisposable
    {
        public ScriptDebuggerLoggerScope(object state)
        {
        }

        public void Dispose()
        {
        }
    }
}

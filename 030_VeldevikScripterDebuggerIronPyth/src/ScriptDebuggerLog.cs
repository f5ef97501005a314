/*
 * Provides a Log method for debugger messages; its body is empty, so every message passed to it is
 * dropped.
 */
using IronPython;
using System.Runtime.CompilerServices;
using IronPython.Modules;
using Microsoft.Scripting.Runtime;
using Microsoft.Scripting;
using Microsoft.Scripting.Actions;

namespace Veldevik.Scripter.Debugger.IronPython
{
    internal class ScriptDebuggerLog
    {
        public void Log(string message)
        {

        }
    }
}

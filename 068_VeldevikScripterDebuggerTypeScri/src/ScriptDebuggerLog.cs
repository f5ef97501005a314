/*
 * Provides an internal logger whose single Log method accepts a message string and discards it, so
 * any call to it has no output and no side effect.
 */
#nullable disable annotations // Imported from Nullable Reference Types project
using System;
using System.Linq;
using Veldevik.Scripter.TypeScript;

#pragma warning disable SA1640 // Generated code
#pragma warning disable SA1202 // Generated code

namespace Veldevik.Scripter.Debugger.TypeScript
{
#pragma warning disable SA1201 // Generated code
    /////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Class for logging.
    /// </summary>
    internal class ScriptDebuggerLog
    {
        public void Log(string message)
        {
        }
    }
}

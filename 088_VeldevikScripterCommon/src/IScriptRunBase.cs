using System;

namespace Veldevik.Scripter
{
    /// <summary>
    /// What every script run (Python, IronPython, TypeScript, DAP) offers to debuggers and panels.
    /// </summary>
    public interface IScriptRunBase
    {
        event EventHandler ScriptCompiled;

        event EventHandler<ScriptErrorEventArgs> ScriptError;

        IScriptSourceBase ScriptSource { get; }

        bool Compiled { get; }

        object Run();

        bool Compile();
    }
}

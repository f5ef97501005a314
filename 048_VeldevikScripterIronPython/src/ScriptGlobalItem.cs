/*
 * Stores a named object as a script global, and the host sets each one as a scope variable.
 */
using System;
using Veldevik.Common.Python;

namespace Veldevik.Scripter.IronPython
{
    public class ScriptGlobalItem : IScriptGlobalItem
    {
        public ScriptGlobalItem(string name, object? obj)
        {
            Name = name;
            Obj = obj;
        }

        public virtual string Name { get; set; }

        /// <summary>
        /// Computed from the current Obj on every read, and null when Obj is null.
        /// </summary>
        public virtual Type? Type => Obj?.GetType();

        public virtual object? Obj { get; set; }
    }
}

/*
 * Names an object exposed to scripts as a global, optionally with the type it should be exposed
 * as.
 */
using System;
using Veldevik.Common;

namespace Veldevik.Scripter.Python
{
    public class ScriptGlobalItem : Veldevik.Common.Python.IScriptGlobalItem
    {
        private Type type;

        public ScriptGlobalItem(string name, object obj)
        {
            Name = name;
            Obj = obj;
        }

        public ScriptGlobalItem(string name, object obj, Type type)
        {
            Name = name;
            Obj = obj;
            this.type = type;
        }

        public virtual string Name { get; set; }

        public virtual object Obj { get; set; }

        public virtual Type Type
        {
            get
            {
                // An explicit type wins, so a string stored with typeof(object) reports object.
                // Otherwise the runtime type of Obj is used, or null when both are missing.
                if (type != null)
                    return type;
                if (Obj == null)
                    return null;
                return Obj.GetType();
            }
        }
    }
}

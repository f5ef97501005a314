using System;

namespace Veldevik.Scripter
{
    /// <summary>
    /// A named host object exposed to scripts, with an optional explicit type; the item the
    /// design-time script items editor creates.
    /// </summary>
    public class ScriptGlobalItem
    {
        private Type type;

        public ScriptGlobalItem(string name, object obj, Type type)
        {
            Name = name;
            Obj = obj;
            this.type = type;
        }

        public virtual string Name { get; set; }

        public virtual object Obj { get; set; }

        /// <summary>
        /// An explicit type wins; otherwise the runtime type of Obj, or null when Obj is null.
        /// </summary>
        public virtual Type Type
        {
            get => type ?? Obj?.GetType();
            set => type = value;
        }
    }
}

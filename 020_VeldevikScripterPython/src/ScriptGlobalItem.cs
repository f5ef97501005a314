using Veldevik.Common.Python;
using Veldevik.Scripter.Python.License;
using Python.Runtime;
using System;

namespace Veldevik.Scripter.Python
{
    /// <summary>
    /// Represents the item that has a <see langword="string"/> name <see cref="Name"/>
    /// and a value <see cref="Obj"/>.
    /// </summary>
    public class ScriptGlobalItem : IScriptGlobalItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptGlobalItem"/> class.
        /// </summary>
        /// <param name="name">The item name.</param>
        /// <param name="obj">The item value.</param>
        public ScriptGlobalItem(string name, object obj)
        {
            Name = name;
            Obj = obj;
        }

        /// <inheritdoc />
        public virtual string Name { get; set; }

        /// <inheritdoc />
        public virtual object Obj { get; set; }

        /// <inheritdoc />
        public virtual Type Type => Obj?.GetType();

        /// <inheritdoc />
        public virtual object ToPythonObject()
        {
            // Obj must not be null here; the conversion is called on it directly.
            return Obj.ToPython();
        }
    }

    /// <summary>
    /// Represents the item that has a <see langword="string"/> name <see cref="Name"/>
    /// and a value <see cref="Obj"/>.
    /// </summary>
    public class ScriptGlobalItem<T> : ScriptGlobalItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptGlobalItem"/> class.
        /// </summary>
        /// <param name="name">The item name.</param>
        /// <param name="obj">The item value.</param>
        public ScriptGlobalItem(string name, T obj)
            : base(name, obj)
        {
        }

        /// <inheritdoc />
        public override Type Type => typeof(T);

        /// <inheritdoc />
        public override object ToPythonObject()
        {
            // The cast to T and the conversion as T expose the value to Python as the declared
            // type, not its runtime type. For example, a derived object held as a base type shows
            // only the base members.
            return ((T)Obj).ToPythonAs<T>();
        }
    }
}

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Represents global item managed by the script run.
    /// </summary>
    public class ScriptGlobalItem : IScriptGlobalItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptGlobalItem"/> and sets name and object.
        /// </summary>
        public ScriptGlobalItem(string name, object obj)
        {
            // Stored as given with no checks; both values can be replaced afterwards.
            Name = name;
            Obj = obj;
        }

        /// <inheritdoc />
        public virtual string Name { get; set; }

        /// <inheritdoc />
        public virtual object Obj { get; set; }
    }
}

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Represents interface for script global items.
    /// </summary>
    public interface IScriptGlobalItem
    {
        /// <summary>
        /// Gets or sets the name of the variable.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the property (variable).
        /// </summary>
        /// <value>The object.</value>
        object? Obj { get; set; }
    }
}

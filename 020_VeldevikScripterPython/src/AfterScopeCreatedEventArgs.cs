namespace Veldevik.Scripter.Python
{
    using System;

    /// <summary>
    /// Represents the arguments of <see cref="PythonScriptEngine.AfterScopeCreated"/> event.
    /// </summary>
    public class AfterScopeCreatedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AfterScopeCreatedEventArgs"/> class.
        /// </summary>
        /// <param name="executionScope">The instance of <see cref="ScriptScope"/> which
        /// is used to set <see cref="ExecutionScope"/>.</param>
        public AfterScopeCreatedEventArgs(ScriptScope executionScope)
        {
            // The scope is stored exactly as passed, with no null check, so handlers see the same
            // scope object that the engine uses for execution.
            ExecutionScope = executionScope;
        }

        /// <summary>
        /// Gets an instance of <see cref="ScriptScope"/> which is used in script execution.
        /// </summary>
        public ScriptScope ExecutionScope { get; }
    }
}

using System;

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Provides data for assembly resolve event.
    /// </summary>
    public class ResolveReferenceEventArgs : EventArgs
    {
        /// <summary>
        /// A handler sets Handled and AssemblyLocation. OnResolveReference reads the location only
        /// when Handled is true.
        /// </summary>
        public ResolveReferenceEventArgs(string reference)
        {
            this.Reference = reference;
        }

        public bool Handled { get; set; }

        /// <summary>
        /// Gets or sets the name of assembly requiring resolving.
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Gets or sets the resolved assembly location.
        /// </summary>
        public string AssemblyLocation { get; set; }
    }
}

using System;

namespace Veldevik.Scripter.IronPython
{
    /// <summary>
    /// Arguments for <see cref="IScriptRunBase.ReferenceResolve"/> event.
    /// </summary>
    public class ResolveReferenceEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResolveReferenceEventArgs"/> class.
        /// </summary>
        /// <param name="reference">Reference to resolve.</param>
        public ResolveReferenceEventArgs(string reference)
        {
            Reference = reference;
        }

        /// <summary>
        /// Gets or sets a value indicating whether reference resolving is handled.
        /// </summary>
        public bool Handled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a reference to resolve.
        /// </summary>
        /// <remarks>Either full or short assembly name can be used.</remarks>
        public string Reference
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets an actual location of the assembly.
        /// </summary>
        public string AssemblyLocation
        {
            get;
            set;
        }
    }
}

using System;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Gives the built assembly of the designed component, whose own types the designer loads.
    /// </summary>
    public interface IDesignedComponentAssemblyProvider
    {
        /// <summary>
        /// Occurs when the assembly has been rebuilt.
        /// </summary>
        event EventHandler AssemblyChanged;

        bool TryGetAssemblyBytes(out byte[] assemblyBytes);
    }
}

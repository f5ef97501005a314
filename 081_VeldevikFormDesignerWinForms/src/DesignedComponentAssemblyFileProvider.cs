using System.IO;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Identifies the file used to construct the design sources.
    /// </summary>
    public class DesignedComponentAssemblyFileProvider : IDesignedComponentAssemblyProvider
    {
        /// <inheritdoc/>
        public event System.EventHandler? AssemblyChanged;

        /// <summary>
        /// Gets or sets a path to a disk file
        /// containing a editable component assembly.
        /// </summary>
        public string? AssemblyFilePath { get; set; }

        /// <summary>
        /// This method raises the event AssemblyChanged event.
        /// </summary>
        public void NotifyAssemblyChanged()
        {
            AssemblyChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <inheritdoc/>
        public bool TryGetAssemblyBytes(out byte[]? assemblyBytes)
        {
            // The out value stays null whenever false is returned.
            assemblyBytes = null;
            var fileName = AssemblyFilePath;

            // File.Exists also returns false for an empty path, so an empty path reads the same as
            // a missing file.
            if (fileName == null || !File.Exists(fileName))
                return false;

            // Reads the whole file on every call, so the bytes always reflect the file as it is on
            // disk at that moment.
            assemblyBytes = File.ReadAllBytes(fileName);
            return true;
        }
    }
}

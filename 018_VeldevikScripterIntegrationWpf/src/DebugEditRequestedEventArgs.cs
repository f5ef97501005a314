// WPF flavour of 057's DebugEditRequestedEventArgs: a container asks its host for the editor of a file.
using System;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Arguments of <see cref="IDebugEditContainer.EditorRequested"/>.
    /// </summary>
    public class DebugEditRequestedEventArgs : EventArgs
    {
        public DebugEditRequestedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Gets the name and path of the file the editor is requested for.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Set by an EditorRequested handler; if it stays null, no editor is created and the lookup
        /// returns null.
        /// </summary>
        public IDebugEdit DebugEdit { get; set; }
    }
}

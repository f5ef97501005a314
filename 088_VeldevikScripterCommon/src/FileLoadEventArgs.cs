using System;

namespace Veldevik.Scripter
{
    /// <summary>
    /// Arguments of a script run's FileLoad event: a handler may supply the file's text itself
    /// by setting <see cref="Text"/> and <see cref="Handled"/>.
    /// </summary>
    public class FileLoadEventArgs : EventArgs
    {
        public FileLoadEventArgs(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Gets the file to load.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Gets or sets the text the handler supplies.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="Text"/> is to be used.
        /// </summary>
        public bool Handled { get; set; }
    }
}

using System;
using System.Windows.Forms;

namespace Veldevik.Editor.Common
{
    /// <summary>
    /// Contains event data for the FindResultClick event.
    /// </summary>
    public class FindResultClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets range in the editor.
        /// </summary>
        public Veldevik.Common.IFileRange FileRange { get; set; }
    }
}

using System;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents result for the <see cref="FindResultsPanel.FindResultClick" /> event.
    /// </summary>
    public class FindResultClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets file range of the find results item click.
        /// </summary>
        public IFileRange? FileRange { get; set; }
    }
}

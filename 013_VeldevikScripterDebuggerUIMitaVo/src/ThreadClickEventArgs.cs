using System;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents result for the <see cref="ThreadsPanel.ThreadClick" /> event.
    /// </summary>
    public class ThreadClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets <see cref="ThreadInfo"/>, threads panel item, which did user click.
        /// </summary>
        public ThreadInfo? Thread { get; set; } = null;
    }
}

using System;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents result for the <see cref="LocalsPanel.AddToWatchClick" /> event.
    /// </summary>
    public class AddToWatchClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets watch expression of the 'add to watch' click.
        /// </summary>
        public string Expression { get; set; } = null!;
    }
}

using System;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents result for the <see cref="ResultsTreeController.WatchAdded" /> event.
    /// </summary>
    public class WatchAddedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets <see cref="string"/> new watched expression.
        /// </summary>
        public string? Expression { get; set; } = null;
    }
}

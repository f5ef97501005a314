using System;
using Veldevik.Common;

namespace Veldevik.Editor.Common.Wpf
{
    /// <summary>
    /// Provides event data for clicking on a search result
    /// </summary>
    public class FindResultClickEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the interface to provide access to the range of the currently displayed file.
        /// </summary>
        public IFileRange FileRange
        {
            // Set by the raiser before the event fires; handlers use it to open the file and move
            // to the range.
            get;
            set;
        }
    }
}

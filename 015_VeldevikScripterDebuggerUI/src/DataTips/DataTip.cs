using Veldevik.Scripter.Debugger.UI.DataTips.Painting;

namespace Veldevik.Scripter.Debugger.UI.DataTips
{
    /// <summary>
    /// Represents functionality of a data tip. Data tip is a pop-up window that can be shown by a script debugger
    /// in order to present a user with some information. Data tip usually contains a tree of items where every item
    /// corresponds to an evaluation result of some expression.
    /// </summary>
    public class DataTip
    {
        private static DataTipPainter defaultPainter;

        /// <summary>
        /// Gets or sets the default <see cref="DataTipPainter"/>.
        /// </summary>
        public static DataTipPainter DefaultPainter
        {
            // The painter is created lazily, so the getter never returns null, even after null has
            // been assigned.
            get
            {
                if (defaultPainter == null)
                {
                    defaultPainter = new DataTipPainter();
                }

                return defaultPainter;
            }

            set
            {
                // Assigning the current painter again returns early so it is not disposed while
                // still in use.
                if (defaultPainter == value)
                {
                    return;
                }

                if (defaultPainter != null)
                {
                    // The setter disposes the painter it replaces.
                    defaultPainter.Dispose();
                }

                defaultPainter = value;
            }
        }

        /// <summary>
        /// Shows a data tip with the specified parameters.
        /// </summary>
        public static IDataTip Show(DataTipShowParameters parameters)
        {
            // Each call creates a new popup.
            return new DataTipPopup(parameters);
        }
    }
}

using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips
{
    /// <summary>
    /// Shows data tips: each call makes a popup that evaluates the expression and opens itself
    /// when results arrive (see DataTipPopup).
    /// </summary>
    public static class DataTip
    {
        private static DataTipPainter defaultPainter = new DataTipPainter();

        /// <summary>
        /// Painter of the tips shown without a custom painter; null restores the plain one.
        /// </summary>
        public static DataTipPainter DefaultPainter
        {
            get => defaultPainter;
            set => defaultPainter = value ?? new DataTipPainter();
        }

        public static IDataTip Show(DataTipShowParameters parameters)
        {
            return new DataTipPopup(parameters);
        }
    }
}

using MitaVo;

namespace Veldevik.Common
{
    public static class ControlUtilities
    {
        /// <summary>
        /// Pairs with SuspendDrawing; each BeginUpdate needs a matching EndUpdate.
        /// </summary>
        public static void ResumeDrawing(Control parent)
        {
            parent.EndUpdate();
        }

        public static void SuspendDrawing(Control parent)
        {
            parent.BeginUpdate();
        }

        public static bool IsMouseOverControl(Control control)
        {
            return control.IsMouseOver;
        }
    }
}

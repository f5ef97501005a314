#if NETFRAMEWORK
/*
 * The System.Drawing flavour of display scaling (net48, WinForms parts). The MitaVo flavour lives
 * in 001 (Veldevik.Common.MitaVo).
 */
using System;
using System.Drawing;

namespace Veldevik.Common
{
    /// <summary>
    /// Scales sizes given for 96 dpi to the primary display's scale factor.
    /// </summary>
    public static class DisplayScaling
    {
        private static double? dpiScale;

        public static double DpiScale
        {
            get
            {
                if (dpiScale == null)
                {
                    try
                    {
                        using (var g = Graphics.FromHwnd(IntPtr.Zero))
                            dpiScale = g.DpiX / 96.0;
                    }
                    catch (Exception)
                    {
                        dpiScale = 1.0;
                    }
                }

                return dpiScale.Value;
            }
        }

        public static bool NeedsScaling => Math.Abs(DpiScale - 1.0) > 0.01;

        public static int AutoScale(int value) => (int)Math.Round(value * DpiScale);

        public static Size AutoScale(Size size) => new Size(AutoScale(size.Width), AutoScale(size.Height));
    }
}
#endif

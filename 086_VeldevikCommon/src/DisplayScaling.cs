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

        /// <summary>
        /// The display scaling in effect.
        /// </summary>
        public static DisplayScalingSettings Settings { get; } = new DisplayScalingSettings();

        /// <summary>
        /// Scales a padding given for 96 dpi.
        /// </summary>
        public static System.Windows.Forms.Padding AutoScale(this System.Windows.Forms.Padding padding) =>
            new System.Windows.Forms.Padding(AutoScale(padding.Left), AutoScale(padding.Top), AutoScale(padding.Right), AutoScale(padding.Bottom));

        /// <summary>
        /// The display scaling in effect.
        /// </summary>
        public class DisplayScalingSettings
        {
            public double EffectiveDpiScale => DpiScale;
        }
    }
}
#endif

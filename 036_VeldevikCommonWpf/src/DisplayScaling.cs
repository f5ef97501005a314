/*
 * The WPF flavour of display scaling: the factor between device pixels and WPF's 96-dpi units.
 * (The System.Drawing flavour is 086's, the MitaVo flavour 001's.)
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Veldevik.Common.Wpf
{
    public static class DisplayScaling
    {
        private static double? dpiScale;

        /// <summary>
        /// Device pixels per WPF unit on the primary display (1.5 at 144 dpi).
        /// </summary>
        public static double DpiScale
        {
            get
            {
                if (dpiScale == null)
                {
                    try
                    {
                        dpiScale = VisualTreeHelper.GetDpi(new DrawingVisual()).DpiScaleX;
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
    }
}

using System;
using Veldevik.Drawing;

namespace Veldevik.Common
{
    /// <summary>
    /// Scales sizes given for 96 dpi to the display's scale factor (the MitaVo toolkit's display).
    /// </summary>
    public static class DisplayScaling
    {
        public static double DpiScale => global::MitaVo.Display.Primary.ScaleFactor;

        public static bool NeedsScaling => !global::MitaVo.DoubleUtils.AreClose(DpiScale, 1.0);

        public static double AutoScale(double value) => value * DpiScale;

        public static int AutoScale(int value) => (int)Math.Round(value * DpiScale);

        public static SizeI AutoScale(SizeI size) => AutoScale(size, 1f);

        /// <summary>scaleFrom is the scale the size was made for, e.g. 2 for double-resolution art.</summary>
        public static SizeI AutoScale(SizeI size, float scaleFrom) => SizeI.Multiply(size, DpiScale / scaleFrom).ToSize();
    }
}

using System.Windows;
using System.Windows.Media;

namespace Veldevik.Common.Wpf
{
    public static class DeviceTransformUtility
    {
        /// <summary>
        /// A point in WPF units of the visual's presentation source to device pixels.
        /// </summary>
        public static Point TransformToDevice(Point point, Visual visual)
        {
            var source = visual != null ? PresentationSource.FromVisual(visual) : null;
            if (source?.CompositionTarget == null)
                return new Point(point.X * DisplayScaling.DpiScale, point.Y * DisplayScaling.DpiScale);
            return source.CompositionTarget.TransformToDevice.Transform(point);
        }
    }
}

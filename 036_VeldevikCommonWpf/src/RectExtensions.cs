using System.Windows;

namespace Veldevik.Common.Wpf
{
    public static class RectExtensions
    {
        /// <summary>
        /// The same size at another location.
        /// </summary>
        public static Rect WithLocation(this Rect rect, Point location)
        {
            return new Rect(location, rect.Size);
        }
    }
}

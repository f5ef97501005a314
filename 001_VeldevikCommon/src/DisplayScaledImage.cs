using Veldevik.Common;
using Veldevik.Drawing;
using MitaVo;
using System;

namespace Veldevik.Common
{
    /// <summary>
    /// Single-image wrapper over DisplayScaledImagesByKey using a constant key of 0.
    /// </summary>
    public class DisplayScaledImage : IDisposable
    {
        DisplayScaledImagesByKey<int> image;

        public DisplayScaledImage(
            Func<Image> getImageFunc,
            Func<Image> getImageHighDpiFunc)
        {
            image = new DisplayScaledImagesByKey<int>(
                _ => getImageFunc(),
                _ => getImageHighDpiFunc());
        }

        public Image ImageNotScaled => image.GetImageNotScaled(0);

        public virtual Image Image => image.GetImage(0);

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                image.Dispose();
            }
        }
    }
}

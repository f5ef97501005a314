using Veldevik.Drawing;
using MitaVo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common
{
    /// <summary>
    /// Builds and caches image lists per display scale factor, from a standard list and an optional
    /// double-resolution list.
    /// </summary>
    public class DisplayScaledAlphaImages : DisposableObject, IDisposable
    {
        private Func<AlphaImageList> getImagesFunc;
        private Func<AlphaImageList> getImagesHighDpiFunc;
        private List<(double ScaleFactor, AlphaImageList Images)> images;

        public DisplayScaledAlphaImages(
            Func<AlphaImageList> getImagesFunc,
            Func<AlphaImageList> getImagesHighDpiFunc)
        {
            this.getImagesFunc = getImagesFunc;
            this.getImagesHighDpiFunc = getImagesHighDpiFunc;
        }

        public AlphaImageList ImagesNotScaled => GetImages(1.0);

        /// <summary>
        /// Each access calls the delegate again, so the delegate should return a stored list rather
        /// than build a new one.
        /// </summary>
        private AlphaImageList InputImages => getImagesFunc();

        private AlphaImageList InputImagesHighDpi => getImagesHighDpiFunc();

        /// <summary>
        /// Gets image list appropriate for display dpi.
        /// </summary>
        public virtual AlphaImageList GetImages(double scaleFactor)
        {
            AlphaImageList? result = null;

            if (images is not null)
            {
                // Cached entries match by closeness, not equality, so 1.2500001 reuses the 1.25
                // list.
                foreach (var (key, value) in images)
                {
                    if (DoubleUtils.AreClose(key, scaleFactor))
                        return value;
                }
            }

            // At 1.0 and, when present, 2.0 the input lists are returned directly without caching;
            // ClearCache never disposes them.
            if (DoubleUtils.AreClose(scaleFactor, 1.0))
            {
                // Return input images for standard DPI.
                return InputImages;
            }

            if (InputImagesHighDpi != null
                && DoubleUtils.AreClose(scaleFactor, 2.0))
            {
                return InputImagesHighDpi;
            }

            result = null;
            int scaleFrom = 1;
            // If the two lists differ in icon count, the high-resolution list is ignored so
            // indexes stay consistent.
            if (InputImages?.Images.Count != InputImagesHighDpi?.Images.Count)
            {
                result = InputImages;
            }
            else if (InputImagesHighDpi != null && DoubleUtils.GreaterThanOrClose(scaleFactor, 2.0))
            {
                result = InputImagesHighDpi;
                scaleFrom = 2;
            }
            else
            {
                result = InputImages;
            }
            if (result is null)
                return null;

            // Scaling from the high-resolution list divides the factor; at 3.0 a 32px list is
            // scaled by 1.5 to 48px.
            double scaleFactor2 = scaleFactor;
            if (scaleFrom != 1)
                scaleFactor2 /= scaleFrom;

            var newImages = new AlphaImageList(
                result.Images,
                SizeI.Multiply(result.ImageSize, scaleFactor2).ToSize());

            if (images is null)
            {
                images = new List<(double ScaleFactor, AlphaImageList Images)>();
            }
            images.Add((scaleFactor, newImages));

            return newImages;
        }

        public void ClearCache()
        {
            if (images is null)
                return;
            // Only generated lists are disposed; the input lists belong to the delegates.
            foreach (var image in images)
                image.Images.Dispose();
            images.Clear();
            images = null;
        }

        protected override void DisposeManaged()
        {
            ClearCache();
        }
    }
}

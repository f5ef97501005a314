using Veldevik.Common;
using Veldevik.Drawing;

namespace Veldevik.Common
{
    public static class DisplayImageScaling
    {
        /// <summary>
        /// Returns a new list sized for the current display; the source list is left unchanged and
        /// still owned by the caller.
        /// </summary>
        public static AlphaImageList CloneAndAutoScaleImageList(AlphaImageList images)
        {
            return new AlphaImageList(
                images.Images,
                DisplayScaling.AutoScale(images.ImageSize));
        }

        /// <summary>
        /// scaleFrom is the scale the source images were made for, e.g. 2 for double-resolution
        /// artwork.
        /// </summary>
        public static AlphaImageList CloneAndAutoScaleImageList(
            AlphaImageList images,
            float scaleFrom)
        {
            return new AlphaImageList(
                images.Images,
                DisplayScaling.AutoScale(images.ImageSize, scaleFrom));
        }

        public static Image CloneAndAutoScaleImage(Image image)
        {
            return CloneAndScaleImage(image, DisplayScaling.AutoScale(image.Size));
        }

        public static Image CloneAndAutoScaleImage(Image image, float scaleFrom)
        {
            return CloneAndScaleImage(image, DisplayScaling.AutoScale(image.Size, scaleFrom));
        }

        private static Image CloneAndScaleImage(Image image, SizeI newSize)
        {
            return new Bitmap(image, newSize);
        }
    }
}

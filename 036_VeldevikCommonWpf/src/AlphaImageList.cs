using System;
using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Common.Wpf
{
    /// <summary>
    /// A list of images with an alpha channel (code completion symbols and the like).
    /// </summary>
    public class AlphaImageList
    {
        public AlphaImageList(IList<Image> images)
        {
            Images = images;
        }

        public IList<Image> Images { get; }
    }

    /// <summary>
    /// An image list in two resolutions: the high-dpi list when the display is scaled and it exists,
    /// else the plain one.
    /// </summary>
    public class DisplayScaledAlphaImages
    {
        private readonly Func<AlphaImageList> getImages;
        private readonly Func<AlphaImageList> getImagesHighDpi;
        private AlphaImageList images;

        public DisplayScaledAlphaImages(Func<AlphaImageList> getImages, Func<AlphaImageList> getImagesHighDpi)
        {
            this.getImages = getImages;
            this.getImagesHighDpi = getImagesHighDpi;
        }

        public AlphaImageList Images => images ??= (DisplayScaling.NeedsScaling ? getImagesHighDpi() : null) ?? getImages();
    }
}

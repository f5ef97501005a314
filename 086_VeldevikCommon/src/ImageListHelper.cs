#if NETFRAMEWORK
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    public static class ImageListHelper
    {
        /// <summary>
        /// Loads an image strip (square images side by side, as high as one image) from the
        /// manifest resources of the type's assembly.
        /// </summary>
        public static ImageList LoadImageListFromStrip(Type type, string resourceName)
        {
            var stream = type.Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
                throw new ArgumentException("Resource not found: " + resourceName, nameof(resourceName));

            // A copy detached from the stream; the list may split the strip later, so it stays alive.
            Bitmap strip;
            using (stream)
            using (var image = Image.FromStream(stream))
                strip = new Bitmap(image);

            var result = new ImageList
            {
                ColorDepth = ColorDepth.Depth32Bit,
                ImageSize = new Size(strip.Height, strip.Height),
            };
            result.Images.AddStrip(strip);
            return result;
        }
    }
}
#endif

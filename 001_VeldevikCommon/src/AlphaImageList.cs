using System;
using System.Collections.Generic;
using System.Linq;

using Veldevik.Drawing;
using MitaVo;

namespace Veldevik.Common
{
    /// <summary>
    /// Holds equally sized icons cut from a strip or resized from a sequence; it owns and disposes
    /// every image it holds.
    /// </summary>
    public class AlphaImageList : IDisposable
    {
        private bool isDisposed;
        private readonly List<Image> images = new List<Image>();

        public AlphaImageList(IEnumerable<Image> images)
        {
            // Enumerates the sequence once here and again in Initialize, so a one-shot sequence
            // would lose its items.
            var firstImage = images.FirstOrDefault();
            if (firstImage == null)
            {
                // An empty sequence gives an empty list with size 0x0 rather than throwing.
                ImageSize = new SizeI(0, 0);
                return;
            }
            Initialize(images, firstImage.Size);
        }

        public AlphaImageList(IEnumerable<Image> images, SizeI size)
        {
            Initialize(images, size);
        }

        /// <summary>
        /// With no width given, icons are taken to be square, as wide as the strip is tall.
        /// </summary>
        public AlphaImageList(Image stripImage)
            : this(stripImage, stripImage.Height)
        {
        }

        public AlphaImageList(Image stripImage, int imageWidth)
        {
            ImageSize = new SizeI(imageWidth, stripImage.Height);

            // Integer division drops a trailing partial icon; a 100px strip with width 16 yields 6
            // icons and ignores 4px. A width of zero throws.
            int numImages = (int)(stripImage.Width / imageWidth);
            for (int i = 0; i < numImages; ++i)
            {
                var rect = new RectI(i * imageWidth, 0, ImageSize.Width, ImageSize.Height);
                var image = stripImage.GetSubBitmap(rect);
                images.Add(image);
            }
        }

        public IReadOnlyList<Image> Images => images;

        public SizeI ImageSize { get; private set; }

        public void Draw(Graphics g, double x, double y, int index)
        {
            if (index < 0 || index >= Images.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            g.DrawImageUnscaled(Images[index], new PointD(x, y));
        }

        /// <summary>
        /// Calls Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            if (disposing)
            {
                foreach (var image in images)
                    image.Dispose();
                images.Clear();
            }

            isDisposed = true;
        }

        private void Initialize(IEnumerable<Image> images, SizeI size)
        {
            this.ImageSize = size;

            // Each source image is copied into a new bitmap of the target size, so the caller
            // keeps ownership of the originals.
            this.images.AddRange(
                images.Select(x => new Bitmap(x, ImageSize)));
        }
    }

    public static class AlphaImageListHelper
    {
        /// <summary>
        /// Shared cache for FastLoadImageListFromStrip; every access locks this dictionary.
        /// </summary>
        private static IDictionary<string, AlphaImageList> alphaImages = new Dictionary<string, AlphaImageList>();

        public static AlphaImageList LoadImageListFromStrip(
			System.Reflection.Assembly assembly,
			string resourceName)
        {
            var il = TryLoadImageListFromStrip(assembly, resourceName);
            if (il == null)
            {
                throw new Exception(string.Format(
                    "Couldn't load embedded resource {0} from assembly {1}",
                    resourceName,
                    assembly));
            }
            return il;
        }

		public static AlphaImageList LoadImageListFromStrip(
			System.Type resourceType,
			string resourceName)
		{
			var il = TryLoadImageListFromStrip(resourceType.Assembly, resourceName);
			if (il == null)
			{
				throw new InvalidOperationException();
			}
			return il;
		}

		public static AlphaImageList FastLoadImageListFromStrip(
			System.Reflection.Assembly assembly,
			string resourceName)
        {
            // The lock covers both lookup and load so two threads never decode the same resource
            // twice.
            lock (alphaImages)
            {
                // The key combines assembly identity and resource name, so equal names in
                // different assemblies stay apart.
                var cacheKey = $"{assembly.FullName?.ToString()}-{resourceName}";
                if (!alphaImages.TryGetValue(cacheKey, out var alphaImage))
                {
                    alphaImage = LoadImageListFromStrip(assembly, resourceName);
                    // Cached lists are never removed or disposed, and every caller gets the same
                    // instance, so callers must not dispose it.
                    alphaImages[cacheKey] = alphaImage;
                }
                return alphaImage;
            }
        }

        public static AlphaImageList TryLoadImageListFromStrip(
			System.Reflection.Assembly assembly,
			string resourceName)
        {
            // Returns null for a missing resource instead of throwing; the stream is closed once
            // the strip is decoded.
            using (var imageStream = assembly.GetManifestResourceStream(resourceName))
            {
                if (imageStream == null)
                    return null;
                return new AlphaImageList(Image.FromStream(imageStream));
            }
        }
    }
}

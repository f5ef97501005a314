using Veldevik.Drawing;
using System;
using System.Collections.Generic;

namespace Veldevik.Common
{
    /// <summary>
    /// Caches display-scaled copies per key; the input delegates' images are never disposed here,
    /// only the scaled copies.
    /// </summary>
    public class DisplayScaledImagesByKey<TKey> : IDisposable
    {
        public delegate Image? GetImageFunc(TKey key);

        GetImageFunc getImageFunc;
        GetImageFunc getImageHighDpiFunc;
        Dictionary<TKey, Image> imagesHighDpiScaled = new();
        Dictionary<TKey, Image> imagesScaled = new();

        public DisplayScaledImagesByKey(
            GetImageFunc getImageFunc,
            GetImageFunc getImageHighDpiFunc)
        {
            this.getImageFunc = getImageFunc;
            this.getImageHighDpiFunc = getImageHighDpiFunc;
        }

        public Image? GetImageNotScaled(TKey key)
        {
            return GetImageEffective(key, scaled: false);
        }

        public virtual Image? GetImage(TKey key)
        {
            return GetImageEffective(key, scaled: true);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var image in imagesScaled)
                    image.Value.Dispose();
                imagesScaled.Clear();

                foreach (var image in imagesHighDpiScaled)
                    image.Value.Dispose();
                imagesHighDpiScaled.Clear();
            }
        }

        private Image? GetInputImage(TKey key)
        {
            return getImageFunc.Invoke(key);
        }

        private Image? GetInputImageHighDpi(TKey key)
        {
            return getImageHighDpiFunc.Invoke(key);
        }

        private Image? GetImageHighDpiScaled(TKey key)
        {
            if (!imagesHighDpiScaled.TryGetValue(key, out var result))
            {
                var image = GetInputImageHighDpi(key);
                if (image != null)
                {
                    result = DisplayImageScaling.CloneAndAutoScaleImage(image, 2f);
                    imagesHighDpiScaled.Add(key, result);
                }
            }
            return result;
        }

        private Image? GetImageScaled(TKey key)
        {
            if (!imagesScaled.TryGetValue(key, out var result))
            {
                var image = GetInputImage(key);
                if (image != null)
                {
                    result = DisplayImageScaling.CloneAndAutoScaleImage(image);
                    imagesScaled.Add(key, result);
                }
            }
            return result;
        }

        private Image? GetImageEffective(
            TKey key,
            bool scaled)
        {
            // Both delegates run on every call, so they should be cheap and return the same image
            // each time.
            var image = GetInputImage(key);
            var imageHighDpi = GetInputImageHighDpi(key);

            var needsScaling = DisplayScaling.NeedsScaling;
            // Without a high-resolution version the scaled copy is returned even when scaled is
            // false or the display needs no scaling.
            if (image is not null && imageHighDpi is null)
            {
                // only low-DPI is available - always scale it
                return GetImageScaled(key);
            }

            // Reached when scaling is off or the high-resolution image exists; the standard image
            // is returned, or null if there is none.
            if (!needsScaling)
            {
                return image;
            }

            // Built before the scaled check, so a request for the unscaled image still creates and
            // caches the scaled copy.
            var imageHighDpiScaled = GetImageHighDpiScaled(key);

            // The unscaled result is the high-resolution original, not the standard image.
            if (!scaled)
                return imageHighDpi;
            return imageHighDpiScaled;
        }
    }
}

/*
 * Provides the icon sets for the evaluation results tree and the index of each named icon within
 * them. Four image lists exist, dark or light at small or large size. Each is built on first use
 * from DefaultImageNames in that order, so an icon's position in any list matches the index that
 * GetImageIndex returns from a dictionary built from the same array. Built lists are cached in
 * static fields until replaced through the setters.
 */
using System.Collections.Generic;
using Veldevik.Drawing;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public static class EvaluationResultsTreeImages
    {
        /// <summary>
        /// Order is significant: Error gets index 0, FieldPublic 1, and so on up to Evaluating at
        /// 10. A duplicate name would make BuildImageIndices throw during static initialisation.
        /// </summary>
        public static readonly string[] DefaultImageNames = {
            "Error",
            "FieldPublic",
            "FieldPrivate",
            "FieldProtected",
            "FieldInternal",
            "PropertyPublic",
            "PropertyPrivate",
            "PropertyProtected",
            "PropertyInternal",
            "StaticMembers",
            "Evaluating",
        };

        /// <summary>
        /// Declared after DefaultImageNames because static field initialisers run in textual order;
        /// placed earlier, it would read a null array.
        /// </summary>
        private static readonly Dictionary<string, int> ImageIndices = BuildImageIndices(DefaultImageNames);

        private static ImageList smallImageListDark = null;
        private static ImageList smallImageListLight = null;
        private static ImageList largeImageListDark = null;
        private static ImageList largeImageListLight = null;

        /// <summary>
        /// The sizes are read only when a list is first built. Changing them later does not affect
        /// a cached list until that list is reset to null.
        /// </summary>
        public static int SmallImageSize = 16;

        public static int LargeImageSize = 32;

        public static ImageList LargeImageListLight
        {
            get
            {
                if (largeImageListLight is null)
                {
                    largeImageListLight = BuildImageList(DefaultImageNames, false, LargeImageSize);
                }

                return largeImageListLight;
            }

            // A list assigned here must keep the DefaultImageNames order, since node image indices
            // come from ImageIndices. Assigning null makes the next read rebuild the default list.
            set => largeImageListLight = value;
        }

        public static ImageList SmallImageListLight
        {
            get
            {
                if (smallImageListLight is null)
                {
                    smallImageListLight = BuildImageList(DefaultImageNames, false, SmallImageSize);
                }

                return smallImageListLight;
            }

            set => smallImageListLight = value;
        }

        public static ImageList SmallImageListDark
        {
            get
            {
                if (smallImageListDark is null)
                {
                    smallImageListDark = BuildImageList(DefaultImageNames, true, SmallImageSize);
                }

                return smallImageListDark;
            }

            set => smallImageListDark = value;
        }

        public static ImageList LargeImageListDark
        {
            get
            {
                if (largeImageListDark is null)
                {
                    largeImageListDark = BuildImageList(DefaultImageNames, true, LargeImageSize);
                }

                return largeImageListDark;
            }

            set => largeImageListDark = value;
        }

        public static ImageList GetImages(bool isDark, bool isLarge)
        {
            if (isDark)
            {
                return isLarge ? LargeImageListDark : SmallImageListDark;
            }
            else
            {
                return isLarge ? LargeImageListLight : SmallImageListLight;
            }
        }

        public static int GetImageIndex(string imageName)
            => ImageIndices.TryGetValue(imageName, out int result) ? result : -1;

        private static ImageList BuildImageList(
            IEnumerable<string> imageNames,
            bool isDark,
            int size)
        {
            var result = new ImageList
            {
                ImageSize = size,
            };

            foreach (string name in imageNames)
            {
                SvgImage image = LoadImage(name);
                // The same SVG source serves both themes; the isDark flag is handed to AddSvg with
                // each image.
                result.AddSvg(image, isDark);
            }

            return result;
        }

        private static SvgImage LoadImage(string imageName)
        {
            switch (imageName)
            {
                case "Error":
                    return KnownColorSvgImages.ImgError;
                case "Evaluating":
                    return KnownDebugSvgImages.ImgEvaluating;
                case "FieldInternal":
                    return KnownDebugSvgImages.ImgFieldInternal;
                case "FieldPrivate":
                    return KnownDebugSvgImages.ImgFieldPrivate;
                case "FieldProtected":
                    return KnownDebugSvgImages.ImgFieldProtected;
                case "FieldPublic":
                    return KnownDebugSvgImages.ImgFieldPublic;
                case "PropertyInternal":
                    return KnownDebugSvgImages.ImgPropertyInternal;
                case "PropertyPrivate":
                    return KnownDebugSvgImages.ImgPropertyPrivate;
                case "PropertyProtected":
                    return KnownDebugSvgImages.ImgPropertyProtected;
                case "PropertyPublic":
                    return KnownDebugSvgImages.ImgPropertyPublic;
                case "StaticMembers":
                    return KnownDebugSvgImages.ImgStaticMembers;
                // Names without an icon get an empty image, so the list still holds one entry per
                // name and later indices do not shift.
                default:
                    return KnownSvgImages.ImgEmpty;
            }
        }

        private static Dictionary<string, int> BuildImageIndices(IEnumerable<string> imageNames)
        {
            var result = new Dictionary<string, int>();

            int index = 0;

            foreach (string name in imageNames)
            {
                result.Add(name, index++);
            }

            return result;
        }
    }
}

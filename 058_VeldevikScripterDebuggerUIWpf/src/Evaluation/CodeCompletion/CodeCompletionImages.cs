/*
 * Provides code completion symbol icons in three forms, each built on first request and cached: an
 * array of plain bitmaps, an observable collection of alpha bitmaps built with high-DPI variants,
 * and a map from SymbolKind to list position. The map numbers kinds in Enum.GetValues order, the
 * same value order Enum.GetNames uses when the images load. An index from GetImageListIndex
 * therefore picks a kind's own icon in either list. All public members are virtual so a subclass
 * can supply other images.
 */
namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Veldevik.Common;
    using Veldevik.Common.Wpf;
    using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

    public class CodeCompletionImages
    {
        private Dictionary<SymbolKind, int> imageListIndices;
        private ImageSource[] imageList;
        private ObservableCollection<ImageSource> alphaImageList;

        public virtual ImageSource[] GetImageList()
        {
            if (this.imageList == null)
            {
                this.imageList = LoadImageList();
            }

            return this.imageList;
        }

        public virtual ObservableCollection<ImageSource> GetAlphaImageList()
        {
            if (this.alphaImageList == null)
            {
                this.alphaImageList = LoadAlphaImages();
            }

            return this.alphaImageList;
        }

        /// <summary>
        /// Example: the third declared SymbolKind maps to 2. A value not declared in the enum has
        /// no key, and the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public virtual int GetImageListIndex(SymbolKind kind)
        {
            if (this.imageListIndices == null)
            {
                this.imageListIndices = new Dictionary<SymbolKind, int>();
                var kinds = Enum.GetValues(typeof(SymbolKind)).Cast<SymbolKind>().ToArray();
                for (int i = 0; i < kinds.Length; i++)
                {
                    this.imageListIndices.Add(kinds[i], i);
                }
            }

            return this.imageListIndices[kind];
        }

        private static ImageSource[] LoadImageList()
        {
            var list = new List<ImageSource>();

            // Resources are read from the assembly that holds CodeCompletionPopup.
            Assembly assembly = typeof(CodeCompletionPopup).Assembly;

            foreach (string name in Enum.GetNames(typeof(SymbolKind)))
            {
                // One embedded PNG per kind, named after the kind, so the array follows enum
                // order.
                string source = string.Format("Veldevik.Scripter.Debugger.UI.Wpf.Resources.CodeComletionSymbols.{0}.png", name);
                BitmapImage img = ImageUtility.LoadBitmap(assembly.GetManifestResourceStream(source));

                list.Add(img);
            }

            return list.ToArray();
        }

        private static ObservableCollection<ImageSource> LoadAlphaImages()
        {
            ObservableCollection<ImageSource> images = new ObservableCollection<ImageSource>();

            Assembly assembly = typeof(CodeCompletionPopup).Assembly;

            // The argument is a file-name suffix: empty for normal images and _HighDpi for
            // high-DPI ones. Each image is named KindAlphaSuffix.png, in enum order.
            Func<string, AlphaImageList> load = s =>
            {
                IList<Image> list = new List<Image>();
                foreach (string name in Enum.GetNames(typeof(SymbolKind)))
                {
                    string source = string.Format("Veldevik.Scripter.Debugger.UI.Wpf.Resources.CodeComletionSymbols.{0}Alpha{1}.png", name, s);
                    var img = Image.FromStream(assembly.GetManifestResourceStream(source));

                    list.Add(img);
                }

                return new AlphaImageList(list);
            };

            // Builds both loaders and keeps the image set that DisplayScaledAlphaImages yields. If
            // it has no images, the returned collection stays empty.
            var alphaList = new DisplayScaledAlphaImages(() => load(string.Empty), () => load("_HighDpi")).Images;

            if (alphaList != null && alphaList.Images != null)
            {
                foreach (Image img in alphaList.Images)
                {
                    AddImage(images, img);
                }
            }

            return images;
        }

        /// <summary>
        /// Converts a System.Drawing image to a WPF BitmapImage by encoding it as PNG into a memory
        /// stream.
        /// </summary>
        private static void AddImage(ObservableCollection<ImageSource> collection, Image source)
        {
            BitmapImage img = new BitmapImage();
            // StreamSource must be set between BeginInit and EndInit for this BitmapImage.
            img.BeginInit();

            MemoryStream stream = new MemoryStream();
            source.Save(stream, ImageFormat.Png);

            // Save leaves the stream position at the end, so rewinding makes decoding start at the
            // PNG's first byte.
            stream.Seek(0, SeekOrigin.Begin);
            img.StreamSource = stream;
            img.EndInit();

            collection.Add(img);
        }
    }
}

/*
 * Supplies data tip visuals: a resource dictionary loaded from the assembly's DataTip XAML, and
 * one icon for each Image enum member. Both are built on first access and cached. LoadImages reads
 * embedded PNGs in enum-name order, each with a high-DPI variant, and GetImage indexes that list
 * by the enum's numeric value. Because of this the list order must follow the enum order.
 * Subclasses can override LoadImages.
 */
namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using Veldevik.Common;
    using Veldevik.Common.Wpf;

    public class DataTipPainter
    {
        /// <summary>
        /// Each member's name is also the embedded resource name of its icon, and its numeric value
        /// is its position in Images. A new member therefore needs both a Name.png and a
        /// Name_HighDpi.png.
        /// </summary>
        public enum Image
        {
            Error,
            FieldPublic,
            FieldPrivate,
            FieldInternal,
            FieldProtected,
            PropertyPublic,
            PropertyPrivate,
            PropertyInternal,
            PropertyProtected,
            StaticMembers,
        }

        private List<ImageSource> images;
        private ResourceDictionary resources;

        public ResourceDictionary Resources
        {
            get
            {
                if (this.resources == null)
                {
                    string assemblyName = typeof(DataTipPainter).Assembly.GetName().Name;

                    // Pack-style relative URI of the form AssemblyName;component/path, so the
                    // dictionary is read from this assembly.
                    string source = assemblyName + ";component/" + "Evaluation/DataTips/DataTip.xaml";

                    this.resources = new ResourceDictionary
                    {
                        Source = new System.Uri(source, System.UriKind.RelativeOrAbsolute)
                    };
                }

                return this.resources;
            }
        }

        protected List<ImageSource> Images
        {
            get
            {
                if (this.images == null)
                {
                    this.images = this.LoadImages();
                }

                return this.images;
            }
        }

        public ImageSource GetImage(Image image)
        {
            // Example: FieldPrivate has value 2, so it returns the third loaded image. That image
            // is FieldPrivate.png, because Enum.GetNames lists the names in value order.
            return this.Images[(int)image];
        }

        /// <summary>
        /// An override must return one image per enum member, in enum order, or GetImage will
        /// return the wrong icon or go out of range.
        /// </summary>
        protected virtual List<ImageSource> LoadImages()
        {
            var list = new List<ImageSource>();
            Func<string, System.Drawing.Image> load = name =>
            {
                return System.Drawing.Image.FromStream(typeof(DataTipPainter).Assembly.GetManifestResourceStream(string.Format(
                             "Veldevik.Scripter.Debugger.UI.Wpf.Resources.Evaluation.{0}.png", name)));
            };

            Func<string, System.Drawing.Image> loadDpiAware = name =>
            {
                // Hands both the normal and the _HighDpi loaders to DisplayScaledImage and uses
                // the image it yields.
                return new DisplayScaledImage(
                        () => load(name),
                        () => load(name + "_HighDpi")).Image;
            };

            foreach (string name in Enum.GetNames(typeof(Image)))
            {
                list.Add(ImageUtility.FromSystemDrawingImage(loadDpiAware(name)));
            }

            return list;
        }
    }
}

using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.FormDesigner.WinForms.Properties;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Represents the images for toolbox item of low and high dpi.
    /// </summary>
    public class CustomToolboxImage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomToolboxImage" /> class with specified parameters.
        /// </summary>
        /// <param name="image">Low dpi image for custom toolbox item.</param>
        /// <param name="imageHighDpi">High dpi image for custom toolbox item.</param>
        public CustomToolboxImage(Image image, Image imageHighDpi)
        {
            // Either image may be null; nothing here checks them.
            Image = image;
            ImageHighDpi = imageHighDpi;
        }

        /// <summary>
        /// Gets the low dpi image for custom toolbox item.
        /// </summary>
        public Image Image
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the high dpi image for custom toolbox item.
        /// </summary>
        public Image ImageHighDpi
        {
            get;
            private set;
        }
    }
}

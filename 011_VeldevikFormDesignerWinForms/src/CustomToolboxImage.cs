using System.Drawing;

namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// Represents a set of custom toolbox images (both regular and high DPI).
/// </summary>
/// <remarks>
/// This class is intended for use at the system-level where user should be able to set any item's icon in the toolbox or even add new items.
/// It is not officially documented.
/// </remarks>
public class CustomToolboxImage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomToolboxImage"/> class.
    /// </summary>
    /// <param name="image">The item image (use <see langword="null"/> for the default one).</param>
    /// <param name="imageHighDpi">The item image for high DPI screens (use <see langword="null"/> for the default one).</param>
    public CustomToolboxImage(Image image, Image imageHighDpi)
    {
        // Either image may be null, which means the default toolbox image is used for that display
        // type.
        Image = image;
        ImageHighDpi = imageHighDpi;
    }

    /// <summary>
    /// Gets the item image (for regular displays). If <see langword="null"/>, signifies that the default is being used.
    /// </summary>
    public Image Image { get; private set; }

    /// <summary>
    /// Gets the item image (for high DPI displays). If <see langword="null"/>, signifies that the default is being used.
    /// </summary>
    public Image ImageHighDpi { get; private set; }
}

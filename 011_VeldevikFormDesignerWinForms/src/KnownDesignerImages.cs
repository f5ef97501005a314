using System;
using System.Drawing;

namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// Exposes images used by the designer.
/// </summary>
public static class KnownDesignerImages
{
    /// <summary>
    /// All images are loaded lazily on first get and cached in these fields; setting a property to
    /// null makes the next get load the image again.
    /// </summary>
    private static Image bringToFrontHS, sendToBackHS, centerHorizontallyHS, centerVerticallyHS;
    private static Image alignObjectsLeftHS, makeSameWidthHS, alignObjectsBottomHS;
    private static Image alignObjectsCenteredVerticalHS, alignObjectsTopHS, alignObjectsRightHS;
    private static Image alignObjectsCenteredHorizontalHS, makeSameHeightHS, makeSameSizeHS;
    private static Image removeHorizontalSpacingHS, makeHorizontalSpacingEqual, properties, deleteHS, pasteHS, copyHS, cutHS;
    private static Image removeVerticalSpacingHS, makeVerticalSpacingEqual, error;
    private static Image moveDown, moveUp, moveOut, moveInto;
    private static Image toolboxCategoryCollapsedVSHighDpi, toolboxCategoryCollapsedVS;
    private static Image toolboxCategoryCollapsedSelectedVSHighDpi, toolboxCategoryCollapsedSelectedVS;
    private static Image toolboxCategoryExpandedVSHighDpi, toolboxCategoryExpandedVS;
    private static Image toolboxCategoryExpandedSelectedVSHighDpi, toolboxCategoryExpandedSelectedVS;
    private static Image propertyGridFilterIcon, propertyGridClearFilterButton;
    private static Image toolboxSearchClearButtonHighDpi, toolboxSearchClearButton;
    private static Image toolboxSearchFocusButtonHighDpi, toolboxSearchFocusButton;

    /// <summary>
    /// Gets the toolbox search clear button (for use with high DPI environments).
    /// </summary>
    public static Image ToolboxSearchClearButtonHighDpi
    {
        get => toolboxSearchClearButtonHighDpi ?? (toolboxSearchClearButtonHighDpi = LoadImage("ToolboxSearchClearButton_HighDpi"));
        set => toolboxSearchClearButtonHighDpi = value;
    }

    /// <summary>
    /// Gets the toolbox search clear button.
    /// </summary>
    public static Image ToolboxSearchClearButton
    {
        get => toolboxSearchClearButton ?? (toolboxSearchClearButton = LoadImage("ToolboxSearchClearButton"));
        set => toolboxSearchClearButton = value;
    }

    /// <summary>
    /// Gets the toolbox search focus button (for use with high DPI environments).
    /// </summary>
    public static Image ToolboxSearchFocusButtonHighDpi
    {
        get => toolboxSearchFocusButtonHighDpi ?? (toolboxSearchFocusButtonHighDpi = LoadImage("ToolboxSearchFocusButton_HighDpi"));
        set => toolboxSearchFocusButtonHighDpi = value;
    }

    /// <summary>
    /// Gets the toolbox search focus button.
    /// </summary>
    public static Image ToolboxSearchFocusButton
    {
        get => toolboxSearchFocusButton ?? (toolboxSearchFocusButton = LoadImage("ToolboxSearchFocusButton"));
        set => toolboxSearchFocusButton = value;
    }

    /// <summary>
    /// Gets the filter icon image.
    /// </summary>
    public static Image PropertyGridFilterIcon
    {
        get => propertyGridFilterIcon ?? (propertyGridFilterIcon = LoadImage("PropertyGrid_FilterIcon"));
        set => propertyGridFilterIcon = value;
    }

    /// <summary>
    /// Gets the clear filter button image.
    /// </summary>
    public static Image PropertyGridClearFilterButton
    {
        get => propertyGridClearFilterButton ?? (propertyGridClearFilterButton = LoadImage("PropertyGrid_ClearFilterButton"));
        set => propertyGridClearFilterButton = value;
    }

    /// <summary>
    /// Gets the collapsed category icon used in the Microsoft's toolbox (for use with high DPI environments).
    /// </summary>
    public static Image ToolboxCategoryCollapsedVSHighDpi
    {
        get => toolboxCategoryCollapsedVSHighDpi ?? (toolboxCategoryCollapsedVSHighDpi = LoadImage("ToolboxCategoryCollapsed_VS_HighDpi"));
        set => toolboxCategoryCollapsedVSHighDpi = value;
    }

    /// <summary>
    /// Gets the collapsed category icon used in the Microsoft's toolbox.
    /// </summary>
    public static Image ToolboxCategoryCollapsedVS
    {
        get => toolboxCategoryCollapsedVS ?? (toolboxCategoryCollapsedVS = LoadImage("ToolboxCategoryCollapsed_VS"));
        set => toolboxCategoryCollapsedVS = value;
    }

    /// <summary>
    /// Gets the collapsed and selected category icon used in the Microsoft's toolbox (for use with high DPI environments).
    /// </summary>
    public static Image ToolboxCategoryCollapsedSelectedVSHighDpi
    {
        get => toolboxCategoryCollapsedSelectedVSHighDpi ?? (toolboxCategoryCollapsedSelectedVSHighDpi = LoadImage("ToolboxCategoryCollapsedSelected_VS_HighDpi"));
        set => toolboxCategoryCollapsedSelectedVSHighDpi = value;
    }

    /// <summary>
    /// Gets the collapsed and selected category icon used in the Microsoft's toolbox.
    /// </summary>
    public static Image ToolboxCategoryCollapsedSelectedVS
    {
        get => toolboxCategoryCollapsedSelectedVS ?? (toolboxCategoryCollapsedSelectedVS = LoadImage("ToolboxCategoryCollapsedSelected_VS"));
        set => toolboxCategoryCollapsedSelectedVS = value;
    }

    /// <summary>
    /// Gets the expanded category icon used in the Microsoft's toolbox (for use with high DPI environments).
    /// </summary>
    public static Image ToolboxCategoryExpandedVSHighDpi
    {
        get => toolboxCategoryExpandedVSHighDpi ?? (toolboxCategoryExpandedVSHighDpi = LoadImage("ToolboxCategoryExpanded_VS_HighDpi"));
        set => toolboxCategoryExpandedVSHighDpi = value;
    }

    /// <summary>
    /// Gets the expanded category icon used in the Microsoft's toolbox.
    /// </summary>
    public static Image ToolboxCategoryExpandedVS
    {
        get => toolboxCategoryExpandedVS ?? (toolboxCategoryExpandedVS = LoadImage("ToolboxCategoryExpanded_VS"));
        set => toolboxCategoryExpandedVS = value;
    }

    /// <summary>
    /// Gets the expanded and selected category icon used in the Microsoft's toolbox (for use with high DPI environments).
    /// </summary>
    public static Image ToolboxCategoryExpandedSelectedVSHighDpi
    {
        get => toolboxCategoryExpandedSelectedVSHighDpi ?? (toolboxCategoryExpandedSelectedVSHighDpi = LoadImage("ToolboxCategoryExpandedSelected_VS_HighDpi"));
        set => toolboxCategoryExpandedSelectedVSHighDpi = value;
    }

    /// <summary>
    /// Gets the expanded and selected category icon used in the Microsoft's toolbox.
    /// </summary>
    public static Image ToolboxCategoryExpandedSelectedVS
    {
        get => toolboxCategoryExpandedSelectedVS ?? (toolboxCategoryExpandedSelectedVS = LoadImage("ToolboxCategoryExpandedSelected_VS"));
        set => toolboxCategoryExpandedSelectedVS = value;
    }

    /// <summary>
    /// Gets the move down icon used in the document outline dialog.
    /// </summary>
    public static Image MoveDown
    {
        get => moveDown ?? (moveDown = LoadImage("MoveDown"));
        set => moveDown = value;
    }

    /// <summary>
    /// Gets the move up icon used in the document outline dialog.
    /// </summary>
    public static Image MoveUp
    {
        get => moveUp ?? (moveUp = LoadImage("MoveUp"));
        set => moveUp = value;
    }

    /// <summary>
    /// Gets the move into icon used in the document outline dialog.
    /// </summary>
    public static Image MoveInto
    {
        get => moveInto ?? (moveInto = LoadImage("MoveInto"));
        set => moveInto = value;
    }

    /// <summary>
    /// Gets the move outicon used in the document outline dialog.
    /// </summary>
    public static Image MoveOut
    {
        get => moveOut ?? (moveOut = LoadImage("MoveOut"));
        set => moveOut = value;
    }

    /// <summary>
    /// Gets the error icon used in the compiler errors dialog.
    /// </summary>
    public static Image Error
    {
        get => error ?? (error = LoadImage("Error"));
        set => error = value;
    }

    /// <summary>
    /// Gets the "Align Objects Centered Horizontal" icon used in the hotspot.
    /// </summary>
    public static Image AlignObjectsCenteredHorizontalHS
    {
        get => alignObjectsCenteredHorizontalHS ?? (alignObjectsCenteredHorizontalHS = LoadImage("AlignObjectsCenteredHorizontalHS"));
        set => alignObjectsCenteredHorizontalHS = value;
    }

    /// <summary>
    /// Gets the "Align Objects To Right" icon used in the hotspot.
    /// </summary>
    public static Image AlignObjectsRightHS
    {
        get => alignObjectsRightHS ?? (alignObjectsRightHS = LoadImage("AlignObjectsRightHS"));
        set => alignObjectsRightHS = value;
    }

    /// <summary>
    /// Gets the "Align Objects Top HS" icon used in the hotspot.
    /// </summary>
    public static Image AlignObjectsTopHS
    {
        get => alignObjectsTopHS ?? (alignObjectsTopHS = LoadImage("AlignObjectsTopHS"));
        set => alignObjectsTopHS = value;
    }

    /// <summary>
    /// Gets the "Align Objects Centered Vertical" icon used in the hotspot.
    /// </summary>
    public static Image AlignObjectsCenteredVerticalHS
    {
        get => alignObjectsCenteredVerticalHS ?? (alignObjectsCenteredVerticalHS = LoadImage("AlignObjectsCenteredVerticalHS"));
        set => alignObjectsCenteredVerticalHS = value;
    }

    /// <summary>
    /// Gets the "Align Objects Bottom" icon used in the hotspot.
    /// </summary>
    public static Image AlignObjectsBottomHS
    {
        get => alignObjectsBottomHS ?? (alignObjectsBottomHS = LoadImage("AlignObjectsBottomHS"));
        set => alignObjectsBottomHS = value;
    }

    /// <summary>
    /// Gets the "Make Same Width" icon used in the hotspot.
    /// </summary>
    public static Image MakeSameWidthHS
    {
        get => makeSameWidthHS ?? (makeSameWidthHS = LoadImage("MakeSameWidthHS"));
        set => makeSameWidthHS = value;
    }

    /// <summary>
    /// Gets the "Make Same Height" icon used in the hotspot.
    /// </summary>
    public static Image MakeSameHeightHS
    {
        get => makeSameHeightHS ?? (makeSameHeightHS = LoadImage("MakeSameHeightHS"));
        set => makeSameHeightHS = value;
    }

    /// <summary>
    /// Gets the "Make Same Size" icon used in the hotspot.
    /// </summary>
    public static Image MakeSameSizeHS
    {
        get => makeSameSizeHS ?? (makeSameSizeHS = LoadImage("MakeSameSizeHS"));
        set => makeSameSizeHS = value;
    }

    /// <summary>
    /// Gets the "Make Horizontal Spacing Equal" icon used in the hotspot.
    /// </summary>
    public static Image MakeHorizontalSpacingEqual
    {
        get => makeHorizontalSpacingEqual ?? (makeHorizontalSpacingEqual = LoadImage("MakeHorizontalSpacingEqual"));
        set => makeHorizontalSpacingEqual = value;
    }

    /// <summary>
    /// Gets the "Remove Horizontal Spacing" icon used in the hotspot.
    /// </summary>
    public static Image RemoveHorizontalSpacingHS
    {
        get => removeHorizontalSpacingHS ?? (removeHorizontalSpacingHS = LoadImage("RemoveHorizontalSpacingHS"));
        set => removeHorizontalSpacingHS = value;
    }

    /// <summary>
    /// Gets the "Make Vertical Spacing Equal" icon used in the hotspot.
    /// </summary>
    public static Image MakeVerticalSpacingEqual
    {
        get => makeVerticalSpacingEqual ?? (makeVerticalSpacingEqual = LoadImage("MakeVerticalSpacingEqual"));
        set => makeVerticalSpacingEqual = value;
    }

    /// <summary>
    /// Gets the "Remove Vertical Spacing" icon used in the hotspot.
    /// </summary>
    public static Image RemoveVerticalSpacingHS
    {
        get => removeVerticalSpacingHS ?? (removeVerticalSpacingHS = LoadImage("RemoveVerticalSpacingHS"));
        set => removeVerticalSpacingHS = value;
    }

    /// <summary>
    /// Gets the "Cut" icon used in the hotspot.
    /// </summary>
    public static Image CutHS
    {
        get => cutHS ?? (cutHS = LoadImage("CutHS"));
        set => cutHS = value;
    }

    /// <summary>
    /// Gets the "Copy" icon used in the hotspot.
    /// </summary>
    public static Image CopyHS
    {
        get => copyHS ?? (copyHS = LoadImage("CopyHS"));
        set => copyHS = value;
    }

    /// <summary>
    /// Gets the "Paste" icon used in the hotspot.
    /// </summary>
    public static Image PasteHS
    {
        get => pasteHS ?? (pasteHS = LoadImage("PasteHS"));
        set => pasteHS = value;
    }

    /// <summary>
    /// Gets the "Delete" icon used in the hotspot.
    /// </summary>
    public static Image DeleteHS
    {
        get => deleteHS ?? (deleteHS = LoadImage("DeleteHS"));
        set => deleteHS = value;
    }

    /// <summary>
    /// Gets the "Properties" icon used in the hotspot.
    /// </summary>
    public static Image Properties
    {
        get => properties ?? (properties = LoadImage("Properties"));
        set => properties = value;
    }

    /// <summary>
    /// Gets the "Align Objects Left" icon used in the hotspot.
    /// </summary>
    public static Image AlignObjectsLeftHS
    {
        get => alignObjectsLeftHS ?? (alignObjectsLeftHS = LoadImage("AlignObjectsLeftHS"));
        set => alignObjectsLeftHS = value;
    }

    /// <summary>
    /// Gets the "Center Vertically" icon used in the hotspot.
    /// </summary>
    public static Image CenterVerticallyHS
    {
        get => centerVerticallyHS ?? (centerVerticallyHS = LoadImage("CenterVerticallyHS"));
        set => centerVerticallyHS = value;
    }

    /// <summary>
    /// Gets the "Center Horizontally" icon used in the hotspot.
    /// </summary>
    public static Image CenterHorizontallyHS
    {
        get => centerHorizontallyHS ?? (centerHorizontallyHS = LoadImage("CenterHorizontallyHS"));
        set => centerHorizontallyHS = value;
    }

    /// <summary>
    /// Gets the "Send To Back" icon used in the hotspot.
    /// </summary>
    public static Image SendToBackHS
    {
        get => sendToBackHS ?? (sendToBackHS = LoadImage("SendToBackHS"));
        set => sendToBackHS = value;
    }

    /// <summary>
    /// Gets the "Bring To Front" icon used in the hotspot.
    /// </summary>
    public static Image BringToFrontHS
    {
        get => bringToFrontHS ?? (bringToFrontHS = LoadImage("BringToFrontHS"));
        set => bringToFrontHS = value;
    }

    /// <summary>
    /// Gets or sets a function that loads an <see cref="Image"/> from a provided image name.
    /// If set, the string provided represents the inner name of the embedded resource.
    /// </summary>
    public static Func<string, Image> LoadImageOverride { get; set; }

    private static Image LoadImage(string imageName)
    {
        // When an override is set it takes full charge, and whatever it returns, including null,
        // is passed back; an override that returns null causes a reload on every get, because
        // nothing gets cached.
        if (LoadImageOverride != null)
        {
            return LoadImageOverride.Invoke(imageName);
        }

        var assembly = typeof(KnownDesignerImages).Assembly;
        // The template's {0} receives the bare image name; for example, "Error" becomes
        // "Veldevik.FormDesigner.WinForms.Resources.Error.png".
        var resourceName = string.Format(ImageResourceTemplate, imageName);

        // A missing resource fails here with the full resource name in the message, rather than
        // later inside Image.FromStream.
        var resourceStream = assembly.GetManifestResourceStream(resourceName) ??
                             throw new ArgumentNullException("Resource stream is null: " + resourceName);
        // The stream is not disposed because the Image loaded from it needs it to stay open for as
        // long as the image is used.
        return Image.FromStream(resourceStream);
    }

    /// <summary>
    /// Gets or sets a value indicating the name of embedded resource with image.
    /// </summary>
    public static string ImageResourceTemplate { get; set; } =
        "Veldevik.FormDesigner.WinForms.Resources.{0}.png";
}

using System;
using System.Drawing;
using System.Drawing.Design;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    /// <summary>
    /// Paints the toolbox: category headers, items, the search buttons and the empty search result.
    /// </summary>
    public interface IToolboxPainter
    {
        Color BackgroundColor { get; }

        /// <summary>
        /// Width taken at the left of headers and items by the glyph or the item image.
        /// </summary>
        int CategoryImageWidth { get; }

        int GetCategoryHeaderHeight(ToolboxCategoryHeaderPaintData data);

        void PaintCategoryHeader(ToolboxCategoryHeaderPaintData data);

        int GetItemHeight(ToolboxItemPaintData data);

        void PaintToolboxItem(ToolboxItemPaintData data);

        void PaintNoResultsFound(Graphics graphics, Rectangle bounds, Font font);

        void PaintSearchButton(Graphics graphics, Rectangle bounds, ControlState state, ToolboxSearchButtonImage image);
    }

    /// <summary>
    /// The state a toolbox header or item is painted in.
    /// </summary>
    public enum ToolboxItemPaintState
    {
        Normal,
        Hovered,
        Pressed,
        Disabled,
    }

    /// <summary>
    /// The state of a toolbox control part (combinable).
    /// </summary>
    [Flags]
    public enum ControlState
    {
        Normal = 1,
        Hovered = 2,
        Pressed = 4,
        Focused = 8,
    }

    /// <summary>
    /// The image of a search box button.
    /// </summary>
    public enum ToolboxSearchButtonImage
    {
        Focus,
        Clear,
    }

    /// <summary>
    /// What a category header is painted from.
    /// </summary>
    public class ToolboxCategoryHeaderPaintData
    {
        public Graphics Graphics { get; set; }

        public Rectangle Bounds { get; set; }

        public string CategoryName { get; set; }

        public bool IsCollapsed { get; set; }

        public bool IsSelected { get; set; }

        public ToolboxItemPaintState State { get; set; }

        public Font Font { get; set; }
    }

    /// <summary>
    /// What a toolbox item is painted from.
    /// </summary>
    public class ToolboxItemPaintData
    {
        public Graphics Graphics { get; set; }

        public Rectangle Bounds { get; set; }

        public string CategoryName { get; set; }

        public ToolboxItem Item { get; set; }

        public Image Image { get; set; }

        public bool IsSelected { get; set; }

        public ToolboxItemPaintState State { get; set; }

        public Font Font { get; set; }
    }
}

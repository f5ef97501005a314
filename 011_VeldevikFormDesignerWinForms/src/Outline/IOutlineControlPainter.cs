using System.Drawing;

namespace Veldevik.FormDesigner.WinForms.Outline
{
    /// <summary>
    /// Paints the outline's nodes and says where their parts are.
    /// </summary>
    public interface IOutlineControlPainter
    {
        Color BackgroundColor { get; }

        Font Font { get; }

        void PaintTreeNode(OutlineTreeNodePaintData data);

        /// <summary>
        /// Bounds (client coordinates) of the marker drawn over a node while something is dragged onto it.
        /// </summary>
        Rectangle GetNodeDropMarkerBounds(OutlineTreeNodePaintData data, int clientWidth);

        /// <summary>
        /// Which part of a node at <paramref name="nestingLevel"/> lies at <paramref name="locationInNode"/>
        /// (relative to the node's row).
        /// </summary>
        TreeNodePart NodeExpandButtonHitTest(int nestingLevel, Point locationInNode);
    }

    /// <summary>
    /// A part of an outline node.
    /// </summary>
    public enum TreeNodePart
    {
        Content,
        ExpandButton,
    }
}

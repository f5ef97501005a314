/*
 * Holds the state needed to paint one node of an outline tree: the drawing surface, the node's
 * bounds, its selection, expansion and editing flags, the component it stands for, its text and
 * image, its depth and whether it has children. Every value is set once in the constructor and
 * exposed read-only, and nothing is computed here. The object does not dispose the Graphics it
 * carries, so the caller keeps ownership of it.
 */
using System.Drawing;

namespace Veldevik.FormDesigner.WinForms.Outline
{
    public class OutlineTreeNodePaintData
    {
        public OutlineTreeNodePaintData(
            global::System.Drawing.Graphics graphics,
            global::System.Drawing.Rectangle nodeBounds,
            bool isSelected,
            bool isExpanded,
            bool isEditing,
            global::System.ComponentModel.IComponent component,
            string text,
            global::System.Drawing.Image image,
            int nestingLevel,
            bool hasChildren)
        {
            Graphics = graphics;
            NodeBounds = nodeBounds;
            IsSelected = isSelected;
            IsExpanded = isExpanded;
            IsEditing = isEditing;
            Component = component;
            Text = text;
            Image = image;
            NestingLevel = nestingLevel;
            HasChildren = hasChildren;
        }

        public global::System.Drawing.Graphics Graphics { get; }

        public global::System.Drawing.Rectangle NodeBounds { get; }

        public bool IsSelected { get; }

        public bool IsExpanded { get; }

        public bool IsEditing { get; }

        public global::System.ComponentModel.IComponent Component { get; }

        public string Text { get; }

        public global::System.Drawing.Image? Image { get; }

        public int NestingLevel { get; }

        public bool HasChildren { get; }
    }
}

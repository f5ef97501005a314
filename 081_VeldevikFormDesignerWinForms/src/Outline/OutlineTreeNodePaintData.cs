/*
 * Immutable bundle of everything needed to paint one node of the outline tree: the drawing surface
 * and bounds, the node's selection, expansion and edit states, the component it stands for, its
 * caption and icon, how deep it is nested, and whether it has children.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Text;

namespace Veldevik.FormDesigner.WinForms.Outline
{
    public class OutlineTreeNodePaintData
    {
        /// <summary>
        /// Each argument is stored exactly as passed. No null or range checks are made, so a null
        /// Graphics, Image or component reaches whoever paints the node.
        /// </summary>
        public OutlineTreeNodePaintData(
            Graphics graphics,
            Rectangle nodeBounds,
            bool isSelected,
            bool isExpanded,
            bool isEditing,
            IComponent component,
            string text,
            Image image,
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

        public Graphics Graphics { get; }

        public Rectangle NodeBounds { get; }

        public bool IsSelected { get; }

        public bool IsExpanded { get; }

        public bool IsEditing { get; }

        public IComponent Component { get; }

        public string Text { get; }

        public Image Image { get; }

        public int NestingLevel { get; }

        public bool HasChildren { get; }
    }
}

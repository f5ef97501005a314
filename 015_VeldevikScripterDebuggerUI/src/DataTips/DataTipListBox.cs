/*
 * Shows evaluation results as rows in a data tip popup. SetItems turns each EvaluationResult into
 * a DataTipListBoxItem, and OnDrawItem paints each row left to right: expand arrow, image, name,
 * column separator, value. All measuring and painting go through the data tip's painter. Column
 * widths are measured once and cached in an ItemsSize snapshot, which SetItems clears. Mouse
 * movement updates the hovered row. When the pointer enters the arrow column of a collapsed row
 * that has children, that child level is expanded through the data tip; scrolling and hit testing
 * come from DataTipListBoxBase.
 */
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.DataTips.Painting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

// ReSharper disable StringLiteralTypo

namespace Veldevik.Scripter.Debugger.UI.DataTips
{
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    internal class DataTipListBox : DataTipListBoxBase
    {
        /// <summary>
        /// Source of the painter and the expansion state, and the target of expand requests; every
        /// layout and paint call reads through it.
        /// </summary>
        private readonly IDataTipInternal dataTip;
        /// <summary>
        /// -1 means no row is under the pointer. The painter uses this to highlight a row, and it
        /// is exposed as SelectedIndex.
        /// </summary>
        private int hoveredItemIndex = -1;
        /// <summary>
        /// True when at least one current item has a value that is not whitespace; only then is the
        /// column separator drawn.
        /// </summary>
        private bool valueColumnNonEmpty;
        /// <summary>
        /// Cached layout for all items. It stays null until GetItemsSize measures, and SetItems
        /// resets it.
        /// </summary>
        private ItemsSize itemsSize;

        public DataTipListBox(IDataTipInternal dataTip)
        {
            this.dataTip = dataTip;

            // Row height is fixed for the life of the control; the base class divides by it for
            // paging and hit testing, so it is set before anything else.
            ItemHeight = GetItemHeight(dataTip);
            MaximumSize = new Size(int.MaxValue, int.MaxValue);
            Margin = new Padding(0, 0, 0, 0);
            Padding = new Padding(0, 0, 0, 0);
        }

        /// <summary>
        /// Here "selected" means hovered: it follows the pointer and is -1 once the mouse leaves.
        /// </summary>
        internal int SelectedIndex
        {
            get
            {
                return hoveredItemIndex;
            }
        }

        // Removes the WS_VSCROLL window style:
        protected override CreateParams CreateParams
        {
            get
            {
                var result = base.CreateParams;
                result.Style &= ~0x00200000;
                return result;
            }
        }

        /// <summary>
        /// Ignores the proposed size and returns the full size of every item, so the popup can grow
        /// to fit all rows.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            return GetItemsSize().TotalSize;
        }

        /// <summary>
        /// BeginUpdate and EndUpdate let Clear and each Add happen without recomputing the scroll
        /// range and repainting every time; EndUpdate does that once at the end.
        /// </summary>
        public void SetItems(IEnumerable<EvaluationResult> results, DataTipEvaluationMode evaluationMode)
        {
            BeginUpdate();

            Items.Clear();
            valueColumnNonEmpty = false;

            foreach (var result in results)
            {
                var item = CreateItem(result, evaluationMode);
                // CreateItem returns null for results that should not be listed, and those are
                // skipped.
                if (item != null)
                {
                    // Once a non-blank value has been seen, the flag stays set for the rest of the
                    // loop.
                    if (!valueColumnNonEmpty)
                    {
                        valueColumnNonEmpty = !string.IsNullOrWhiteSpace(item.Value);
                    }

                    Items.Add(item);
                }
            }

            EndUpdate();

            // Clearing the cache makes the next GetItemsSize measure the new items.
            itemsSize = null;
        }

        /// <summary>
        /// Unlike GetItemsSize, this is not cached. It measures only the first maxItemsCount rows,
        /// so a caller can size the popup for a limited number of visible rows.
        /// </summary>
        public Size CalculateItemsSize(int maxItemsCount)
        {
            return CalculateItemsPreferredSize(maxItemsCount).TotalSize;
        }

        /// <summary>
        /// Counts a row as visible when its index lies from TopIndex up to TopIndex plus the number
        /// of whole rows that fit in Height, both ends included.
        /// </summary>
        public bool IsItemVisible(int index)
        {
            if (index < TopIndex)
            {
                return false;
            }

            int itemsInPage = Height / ItemHeight;

            if (index > TopIndex + itemsInPage)
            {
                return false;
            }

            return true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // While a context menu is open, the hover state is left alone, so the highlighted row
            // does not change.
            if (dataTip.IsContextMenuOpenInAnyParentOrChildPopup())
            {
                // Avoid unnecessary refreshes when a data tip popup is focused.
                return;
            }

            UpdateHoveredItem();

            int itemIndex = IndexFromPoint(e.Location);
            if (itemIndex == -1)
            {
                return;
            }

            // Check whether the mouse is over the "expand arrow" cell:
            int arrowEndX = GetItemsSize().ExpandArrowColumnEndPosition;

            if (e.Location.X < arrowEndX)
            {
                // The mouse is over the "expand arrow" cell:
                var item = (DataTipListBoxItem)Items[itemIndex];
                // The expanding check stops repeated mouse moves over the same arrow from sending
                // more ExpandItem calls while one is still in progress.
                if (item.HasChildren && !dataTip.IsItemExpanded(item.Data) && !dataTip.IsItemExpanding(item.Data))
                {
                    var rect = GetItemRectangle(itemIndex).WithX(arrowEndX);
                    // The rectangle goes to ExpandItem in screen coordinates, since the child
                    // level is shown outside this control.
                    dataTip.ExpandItem(item.Data, RectangleToScreen(rect));
                }
            }
        }

        /// <summary>
        /// Scrolling moves rows under a cursor that has not moved, so the hover is recomputed from
        /// the current cursor position.
        /// </summary>
        protected override void OnTopIndexChanged()
        {
            base.OnTopIndexChanged();
            UpdateHoveredItem();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Resets the hover and repaints so that no row stays highlighted once the pointer
            // leaves.
            hoveredItemIndex = -1;
            Refresh();
        }

        protected override void OnPaintBackgroundRegion(Graphics g, Region region)
        {
            dataTip.Painter.PaintPopupBackground(g, region, dataTip);
        }

        /// <summary>
        /// Layout walks x from the row's left edge, adding each element's left padding, its width
        /// and its right padding in turn. Space for the arrow is reserved even when a row has no
        /// children, so images and names line up across rows.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            var painter = dataTip.Painter;
            var g = e.Graphics;
            var bounds = e.Bounds;

            DataTipListBoxItem item = (DataTipListBoxItem)Items[e.Index];

            // Centres an element vertically in the row. For example, a row at top 40 with height
            // 20 and an element 16 high gives y = 40 + (20 - 16) / 2 = 42.
            Func<int, Size, Rectangle> getItemElementRectangle = (left, size) =>
                new Rectangle(new Point(left, 0), size).WithY(bounds.Top + (bounds.Height - size.Height) / 2);

            painter.PaintItemBackground(g, bounds, dataTip, hoveredItemIndex == e.Index);

            // Draw expand arrow:
            int x = bounds.Left + painter.ExpandArrowPadding.Left;
            Size expandArrowSize = painter.GetExpandArrowSize();
            if (item.HasChildren)
            {
                painter.PaintItemExpandArrow(g, getItemElementRectangle(x, expandArrowSize), dataTip, item.Data,
                    dataTip.IsItemExpanded(item.Data));
            }

            // Draw image:
            x += painter.ExpandArrowPadding.Right + expandArrowSize.Width + painter.ItemImagePadding.Left;
            Size itemImageSize = painter.GetItemImageSize();
            painter.PaintItemImage(g, getItemElementRectangle(x, itemImageSize), dataTip, item.Data);

            // Draw name:
            x += painter.ItemImagePadding.Right + itemImageSize.Width + painter.ItemNameTextPadding.Left;
            Size itemNameSize = painter.MeasureItemNameText(item.Data, item.Name);
            painter.PaintItemNameText(g, getItemElementRectangle(x, itemNameSize), dataTip, item.Data, item.Name);

            // Separator
            var size = GetItemsSize();
            // Every row adds the same widest name width, taken from the shared cache, so the
            // separator and the value column line up across all rows.
            x += size.NameColumnWidth;

            if (valueColumnNonEmpty)
            {
                painter.PaintColumnSeparator(g, new Point(x, bounds.Top - 1), new Point(x, bounds.Bottom + 1), dataTip);
            }

            x += painter.GetColumnSeparatorWidth() + painter.ItemValueTextPadding.Left;

            // Draw Value
            Size itemValueSize = painter.MeasureItemValueText(item.Data, item.Value);
            painter.PaintItemValueText(g, getItemElementRectangle(x, itemValueSize), dataTip, item.Data, item.Value);
        }

        /// <summary>
        /// Height is the painter's text height plus the largest vertical padding among the four
        /// element paddings. For example, text 13 with vertical paddings 2, 4, 6 and 2 gives 19.
        /// </summary>
        private static int GetItemHeight(IDataTipInternal dataTip)
        {
            var painter = dataTip.Painter;
            var verticalPadding = Enumerable.Max(new[]
            {
                painter.ExpandArrowPadding,
                painter.ItemImagePadding,
                painter.ItemNameTextPadding,
                painter.ItemValueTextPadding
            }, x => x.Vertical);

            return painter.GetItemTextHeight() + verticalPadding;
        }

        private void UpdateHoveredItem()
        {
            // Cursor.Position is in screen coordinates, so it is converted to client coordinates
            // before hit testing.
            int itemIndex = IndexFromPoint(PointToClient(Cursor.Position));
            // Repaints only when the hovered row actually changes, not on every mouse move.
            if (hoveredItemIndex != itemIndex)
            {
                hoveredItemIndex = itemIndex;
                Refresh();
            }
        }

        /// <summary>
        /// The label is the expression in Parameters mode and the result name otherwise. Each item
        /// gets image index 0, and a result of any type not handled here throws.
        /// </summary>
        private DataTipListBoxItem CreateItem(EvaluationResult data, DataTipEvaluationMode evaluationMode)
        {
            var errorResult = data as ErrorEvaluationResult;
            string name = evaluationMode == DataTipEvaluationMode.Parameters ? data.Expression : data.Name;

            if (errorResult != null)
            {
                // An error whose message exactly matches this text yields null, so SetItems leaves
                // the row out of the list.
                if (string.Compare("Unable to evaluate expression.", errorResult.ErrorMessage) == 0)
                {
                    // Ignore
                    return null;
                }

                // Any other error becomes a row that shows the error message as its value.
                return new DataTipListBoxItem(data, name, errorResult.ErrorMessage, 0,
                    false /* error results are always leaf */);
            }

            var valueResult = data as ValueEvaluationResult;
            if (valueResult != null)
            {
                return new DataTipListBoxItem(data, name, valueResult.ValueString, 0,
                    valueResult.HasChildren);
            }

            var groupResult = data as GroupEvaluationResult;
            if (groupResult != null)
            {
                // Groups show no value but are always expandable.
                return new DataTipListBoxItem(data, name, string.Empty, 0,
                    true /* group results always have children */);
            }

            throw new Exception();
        }

        private ItemsSize GetItemsSize()
        {
            if (itemsSize == null)
            {
                itemsSize = CalculateItemsPreferredSize(int.MaxValue);
            }

            return itemsSize;
        }

        /// <summary>
        /// Each column is as wide as its widest cell, padding included, across at most
        /// maxItemsCount items. The height is the smaller of the item count and the limit, times
        /// ItemHeight; for example, 30 items with a limit of 10 and ItemHeight 20 give 200.
        /// </summary>
        private ItemsSize CalculateItemsPreferredSize(int maxItemsCount)
        {
            var painter = dataTip.Painter;

            int nameColumnWidth = int.MinValue;
            int valueColumnWidth = int.MinValue;

            var itemIndex = 0;
            foreach (DataTipListBoxItem item in Items)
            {
                itemIndex++;

                if (itemIndex > maxItemsCount)
                {
                    break;
                }

                int nameTextWidth = painter.MeasureItemNameText(item.Data, item.Name).Width;
                int nameItemWidth = nameTextWidth + painter.ItemNameTextPadding.Horizontal;
                nameColumnWidth = Math.Max(nameColumnWidth, nameItemWidth);

                int valueTextWidth = painter.MeasureItemValueText(item.Data, item.Value).Width;
                int valueItemWidth = valueTextWidth + painter.ItemValueTextPadding.Horizontal;
                valueColumnWidth = Math.Max(valueColumnWidth, valueItemWidth);
            }

            int width = nameColumnWidth + painter.GetColumnSeparatorWidth() + valueColumnWidth;

            var expandArrowWidth = painter.GetExpandArrowSize().Width + painter.ExpandArrowPadding.Horizontal;
            var imageColumnWidth = painter.GetItemImageSize().Width + painter.ItemImagePadding.Horizontal;
            width += expandArrowWidth + imageColumnWidth;

            var itemsSize = new Size(width, Math.Min(Items.Count, maxItemsCount) * ItemHeight);

            // The second argument is the x position where the arrow column ends, which OnMouseMove
            // uses as its threshold. For example, an arrow 9 wide with horizontal padding 4 and an
            // image left padding of 3 gives 16.
            return new ItemsSize(itemsSize, expandArrowWidth + painter.ItemImagePadding.Left, imageColumnWidth,
                nameColumnWidth);
        }

        /// <summary>
        /// Read-only snapshot of measured widths. It is replaced as a whole rather than updated, so
        /// one computation is used consistently for painting and hit testing.
        /// </summary>
        private class ItemsSize
        {
            public ItemsSize(Size totalSize, int expandArrowColumnEndPosition, int imageColumnWidth, int nameColumnWidth)
            {
                TotalSize = totalSize;
                ExpandArrowColumnEndPosition = expandArrowColumnEndPosition;
                ImageColumnWidth = imageColumnWidth;
                NameColumnWidth = nameColumnWidth;
            }

            public Size TotalSize { get; }

            public int ExpandArrowColumnEndPosition { get; }

            public int ImageColumnWidth { get; }

            public int NameColumnWidth { get; }
        }
    }
}

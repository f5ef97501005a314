/*
 * Provides an owner-drawn list of fixed-height rows on a scrollable control. Items live in an
 * observable collection. Any change there, or the end of a BeginUpdate/EndUpdate batch, sets the
 * scroll range to items times ItemHeight and repaints. TopIndex scrolls by whole rows and keeps
 * the pixel scroll position in step. OnPaint paints the background for the clip region, then calls
 * the virtual OnDrawItem for each row that intersects the clip. Derived controls override
 * OnDrawItem, OnPaintBackgroundRegion and OnTopIndexChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

// ReSharper disable StringLiteralTypo

namespace Veldevik.Scripter.Debugger.UI.DataTips
{
    [DesignerCategoryAttribute("Code")]
    [ToolboxItem(false)]
    internal class DataTipListBoxBase : ScrollableControl
    {
        /// <summary>
        /// Any Add, Remove or Clear on this collection raises CollectionChanged, which leads to
        /// OnItemsChanged.
        /// </summary>
        private readonly ObservableCollection<object> items = new ObservableCollection<object>();

        private int topIndex;
        private bool updating;

        public DataTipListBoxBase()
        {
            items.CollectionChanged += (o, e) => OnItemsChanged();

            // Does all painting in OnPaint and double-buffers it, which keeps the repeated Refresh
            // calls from flickering.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Returns the observable collection itself, so changes made through the IList still raise
        /// the change notification.
        /// </summary>
        public IList<object> Items
        {
            get
            {
                return items;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int TopIndex
        {
            get
            {
                return topIndex;
            }

            set
            {
                int itemsInPage = ItemsInScrollPage;
                // Clamped to the valid range. For example, 20 items with 5 per page give a maximum of
                // 15.
                int newValue = Math.Max(0, Math.Min(value, items.Count - itemsInPage));
                topIndex = newValue;
                // The pixel scroll offset is kept equal to the top row times the row height, which
                // GetItemRectangle relies on.
                VerticalScroll.Value = newValue * ItemHeight;
                Refresh();
                OnTopIndexChanged();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ItemHeight { get; set; }

        /// <summary>
        /// Only whole rows are counted; for example, Height 95 with ItemHeight 20 gives 4. An
        /// ItemHeight of 0 makes this throw a DivideByZeroException.
        /// </summary>
        protected int ItemsInScrollPage
        {
            get
            {
                return Height / ItemHeight;
            }
        }

        /// <summary>
        /// Batches cannot be nested: calling BeginUpdate twice throws, and so does EndUpdate
        /// without a matching BeginUpdate.
        /// </summary>
        public void BeginUpdate()
        {
            if (updating)
            {
                throw new Exception();
            }

            updating = true;
        }

        public void EndUpdate()
        {
            if (!updating)
            {
                throw new Exception();
            }

            updating = false;
            // Applies all the changes made during the batch in one scroll update and repaint.
            OnItemsChanged();
        }

        protected virtual void OnTopIndexChanged()
        {
        }

        /// <summary>
        /// Default drawing shows the item's ToString text.
        /// </summary>
        protected virtual void OnDrawItem(DrawItemEventArgs e)
        {
            if (Items.Count > 0)
            {
                e.DrawBackground();
                using (var brush = new SolidBrush(ForeColor))
                {
                    e.Graphics.DrawString(Items[e.Index].ToString(), e.Font, brush, e.Bounds.X, e.Bounds.Y);
                }
            }
        }

        protected virtual void OnPaintBackgroundRegion(Graphics g, Region region)
        {
            using (var brush = new SolidBrush(BackColor))
            {
                g.FillRegion(brush, region);
            }
        }

        /// <summary>
        /// A row's top is its index times the row height, minus the scroll offset. For example,
        /// index 5 with ItemHeight 20 and scroll 40 gives y = 60.
        /// </summary>
        protected Rectangle GetItemRectangle(int index)
        {
            return new Rectangle(
                ClientRectangle.Left,
                ClientRectangle.Top + ItemHeight * index - VerticalScroll.Value,
                ClientRectangle.Width,
                ItemHeight);
        }

        /// <summary>
        /// Returns -1 for points outside the client area. Otherwise it adds the number of whole
        /// rows down from the top to TopIndex.
        /// </summary>
        protected int IndexFromPoint(Point point)
        {
            if (!ClientRectangle.Contains(point))
            {
                return -1;
            }

            return TopIndex + point.Y / ItemHeight;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var region = new Region(e.ClipRectangle);
            // The background is painted over the whole clip rectangle before any rows are drawn on
            // top.
            OnPaintBackgroundRegion(e.Graphics, region);

            if (Items.Count > 0)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    var rect = GetItemRectangle(i);

                    if (e.ClipRectangle.IntersectsWith(rect))
                    {
                        OnDrawItem(new DrawItemEventArgs(e.Graphics, Font, rect, i, DrawItemState.Default, ForeColor,
                            BackColor));

                        region.Complement(rect);
                    }
                }
            }

            region.Dispose();
            base.OnPaint(e);
        }

        /// <summary>
        /// Changes made while a batch is open are ignored here, because EndUpdate calls this method
        /// once at the end.
        /// </summary>
        private void OnItemsChanged()
        {
            if (!updating)
            {
                VerticalScroll.Maximum = items.Count * ItemHeight;
                Refresh();
            }
        }
    }
}
